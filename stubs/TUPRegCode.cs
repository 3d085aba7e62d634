// Stand-in for the maker's registration-code library, which can't be had. It knows no
// registration code, so the licence check stays in force: no code is generated, no user is
// ever registered and a registration is never recorded.
namespace XpsToImage
{
    public static class TUPRegCode
    {
        public static void GenerateRegCode(string programName, string userName, ref string regCode)
        {
        }

        public static bool IsUserRegistered()
        {
            return false;
        }

        public static void DoRegistration()
        {
        }
    }
}
