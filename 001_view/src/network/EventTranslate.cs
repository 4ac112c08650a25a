/*
 * Maps a byte event code to a readable name for logs. It reflects once, in the static constructor,
 * over the public static constants of Photon's load-balancing EventCode and of
 * PhotonNetworkManager. Translate returns the first constant whose value is a byte equal to the
 * code, and otherwise the number as text.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;

namespace network
{
    public class EventTranslate
    {
        private static List<FieldInfo> fields;

        static EventTranslate()
        {
            fields = new List<FieldInfo>();

            fields.AddRange(GetFields(typeof(ExitGames.Client.Photon.LoadBalancing.EventCode)));

            // Added after the EventCode constants, so when both define the same byte value the
            // EventCode name is returned.
            fields.AddRange(GetFields(typeof(PhotonNetworkManager)));
        }

        public static string Translate(byte code)
        {
            var match = fields.Find((field) =>
            {
                object val = field.GetRawConstantValue();
                if (val is byte)
                {
                    return (byte)val == code;
                }
                return false;
            });
            return match != null ? match.Name : code.ToString();
        }

        private static IEnumerable<FieldInfo> GetFields(Type type)
        {
            
            // IsLiteral with !IsInitOnly keeps only const fields; static readonly fields and
            // non-byte constants never match.
            return type.GetFields(BindingFlags.FlattenHierarchy
                                | BindingFlags.Static
                                | BindingFlags.Public).Where(fi => fi.IsLiteral && !fi.IsInitOnly);
        }
    }
}
