using Torralia.IO.Scripting.ASS;

namespace Torralia.IO.Scripting
{
	/// <summary>
	/// Helper class for Torralia.
	/// </summary>
	public static class General
	{
		///<summary>Returns a string array of formats supported by torralia when saving.</summary>
		public static string[] SupportedSaveFormats()
        {
            // A new array is returned on each call, so a caller changing it does not affect later
            // calls.
            return new string[] { ".ass" };
        }

		///<summary>Returns a string array of formats supported by torralia when open.</summary>
		public static string[] SupportedOpenFormats()
        {
            return new string[] { ".ass" };
        }
	}
}
