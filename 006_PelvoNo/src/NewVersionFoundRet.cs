/*
 * Holds the result of a version check: whether a newer version was found, its major, minor and
 * build numbers, the minimum required major, minor and build numbers, and release notes text. One
 * constructor fills only the notes, with found and required versions both 1.0.0 and no new version
 * flagged; the other sets every field. Equality compares all eight fields, and the hash is built
 * from the same eight.
 */
namespace PelvoNo
{
    public struct NewVersionFoundRet

    {
        /// <summary>
        /// Example: new NewVersionFoundRet("notes") gives NewVersionFound false, found 1.0.0 and
        /// required 1.0.0.
        /// </summary>
        public NewVersionFoundRet(string inpNoteworthyReleaseNotes)
        {
            NewVersionFound = false;
            MajorVerFound = 1;
            MinorVerFound = 0;
            BuildNumFound = 0;
            RequiredMajorVerFound = 1;
            RequiredMinorVerFound = 0;
            RequiredBuildNumFound = 0;
            NoteworthyReleaseNotes = inpNoteworthyReleaseNotes;
        }

        public NewVersionFoundRet(bool inpNewVersionFound, int inpMajorVerFound, int inpMinorVerFound, int inpBuildNumFound, int inpRequiredMajorVerFound, int inpRequiredMinorVerFound, int inpRequiredBuildNumFound, string inpNoteworthyReleaseNotes)
        {
            NewVersionFound = inpNewVersionFound;
            MajorVerFound = inpMajorVerFound;
            MinorVerFound = inpMinorVerFound;
            BuildNumFound = inpBuildNumFound;
            RequiredMajorVerFound = inpRequiredMajorVerFound;
            RequiredMinorVerFound = inpRequiredMinorVerFound;
            RequiredBuildNumFound = inpRequiredBuildNumFound;
            NoteworthyReleaseNotes = inpNoteworthyReleaseNotes;
        }

        public bool NewVersionFound;
        public int MajorVerFound;
        public int MinorVerFound;
        public int BuildNumFound;
        public int RequiredMajorVerFound;
        public int RequiredMinorVerFound;
        public int RequiredBuildNumFound;
        public string NoteworthyReleaseNotes;

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            var a = (NewVersionFoundRet)obj;

            if (NewVersionFound != a.NewVersionFound)
                return false;

            if (MajorVerFound != a.MajorVerFound)
                return false;

            if (MinorVerFound != a.MinorVerFound)
                return false;

            if (BuildNumFound != a.BuildNumFound)
                return false;

            if (RequiredMajorVerFound != a.RequiredMajorVerFound)
                return false;

            if (RequiredMinorVerFound != a.RequiredMinorVerFound)
                return false;

            if (RequiredBuildNumFound != a.RequiredBuildNumFound)
                return false;

            // String == compares text, so results built from separate but identical note strings
            // are equal, and two null notes are equal too.
            return NoteworthyReleaseNotes == a.NoteworthyReleaseNotes;
        }

        public override int GetHashCode()
        {
            // An eight-element tuple hashes every field Equals checks, so equal values get equal
            // hashes.
            return (NewVersionFound, MajorVerFound, MinorVerFound, BuildNumFound, RequiredMajorVerFound, RequiredMinorVerFound, RequiredBuildNumFound, NoteworthyReleaseNotes).GetHashCode();
        }

        public static bool operator ==(NewVersionFoundRet left, NewVersionFoundRet right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(NewVersionFoundRet left, NewVersionFoundRet right)
        {
            // Defined as the negation of ==, so both operators stay consistent with Equals.
            return !(left == right);
        }
    }
}
