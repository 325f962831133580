/// <summary>
/// Holds constant strings and flags describing the git state a build came from (dirty flag, branch,
/// commit hashes, commit count, tag) and version numbers split into parts.
/// </summary>
class ThisAssembly
{
	public class Git
	{
        public const bool IsDirty = false;
        /// <summary>
        /// Same value as IsDirty, as text.
        /// </summary>
        public const string IsDirtyString = "false";
		public const string Branch = "release-5.0.0-sr9";
		/// <summary>
		/// The first nine characters of Sha.
		/// </summary>
		public const string Commit = "8f765bd87";
		public const string Sha = "8f765bd87a2968bef9c86122d88c9c47be9196d2";
		public const string Commits = "884";
		public const string Tag = "release-5.0.0-sr9";

		public const string BaseTag = "release-5.0.0-sr9";

		public class BaseVersion
		{
			public const string Major = "5";
			public const string Minor = "0";
			public const string Patch = "0";
		}

		public class SemVer
		{
			public const string Major = "5";
			public const string Minor = "0";
			/// <summary>
			/// Equals Commits, while BaseVersion.Patch is "0".
			/// </summary>
			public const string Patch = "884";
			public const string Label = "";
			public const string DashLabel = "";
			public const string Source = "File";
		}
    }
}
