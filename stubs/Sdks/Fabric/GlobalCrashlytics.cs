// Stand-in for Fabric.Crashlytics.Crashlytics as the client names it without its namespace: view/chests/ChestOpenView.cs
// writes Crashlytics.Crashlytics.RecordCustomException(...) with only `using Fabric;`, and other files write
// Crashlytics.RecordCustomException(...). This global-namespace type answers both: it is the Crashlytics class
// itself (RecordCustomException) and holds a type named Crashlytics (inherited from CrashlyticsScope, since
// C# forbids a nested type named like its outer type).
public class Crashlytics : CrashlyticsScope
{
}
