// Part of the Fabric.Crashlytics stand-in: base of the global-namespace Crashlytics, holding the nested Crashlytics
// (see GlobalCrashlytics.cs); both are Fabric.Crashlytics.Crashlytics.
public class CrashlyticsScope : Fabric.Crashlytics.Crashlytics
{
	public class Crashlytics : Fabric.Crashlytics.Crashlytics
	{
	}
}
