/*
 * Static read-only properties return fixed program metadata: a display name, a web address and a
 * major version number.
 */
using System;

namespace HullWhiteModel
{
    class ProgramValues
    {
        public static String ProgramName { get { return "ESG – Yield Curve Simulation"; } }
        public static String WebURL { get { return "http://www.brarifen.example"; } }
        public static Int32 MajorVersion { get { return 1; } }
    }
}
