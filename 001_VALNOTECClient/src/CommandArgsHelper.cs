using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace VALNOTEC.Client
{
    public static class CommandArgsHelper
    {
        /// <summary>
        /// Takes everything after the first "PatientcaseId=" up to the end of the string. For
        /// example, "valnotec:PatientcaseId=abc" yields "abc".
        /// </summary>
        private static Regex match_share_valnotec = new Regex(@"(?<=PatientcaseId=).*?(?=$)");

        public static string MachingShareArgs(IEnumerable<string> args)
        {
            if (args == null) { return null; }
            // Only the last argument is examined; earlier arguments are ignored.
            var arg = args.LastOrDefault();
            if (arg == null) { return null; }
            var match = match_share_valnotec.Match(arg);
            if (match.Success)
            {
                return match.Value;
            }
            return null;
        }
    }
}
