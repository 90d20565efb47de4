using System;
using System.IO;

namespace ConfigurationManager.Services
{
	/// <summary>
    /// File service.
	/// </summary>
    static class FileService
	{
		/// <summary>
        /// Get a unique file name
		/// </summary>
		/// <param name="fileName"></param>
		/// <returns></returns>
		public static string GetUniqueFileName(string fileName)
		{
			// Check if file or folder exists
			if (File.Exists(fileName) || Directory.Exists(fileName))
			{
				// Get the directory & non extension path from the file name
				var path = Path.GetDirectoryName(fileName);
				var fn = Path.GetFileNameWithoutExtension(fileName);
				var ext = Path.GetExtension(fileName);
				// If "out\part.txt" exists and has no underscore, numbering starts at 1, and
				// "out\part_1.txt", "out\part_2.txt" and so on are tried in turn. For "part_7.txt"
				// numbering starts at 7 and the suffix stays, giving "part_7_7.txt" first.
				var index = fn.LastIndexOf('_');

				// Get the last index from the file name
				int lastIndex;
				// A suffix that is not a number, or a name with no underscore, starts the count at
				// 1.
				if (index == -1 || !Int32.TryParse(fn.Substring(index + 1), out lastIndex))
				{
				    lastIndex = 1;
				}

				// Make a copy of this index
				var newIndex = lastIndex;

				// Loop and keep incrementing
				while (File.Exists(fileName) || Directory.Exists(fileName))
				{
					// Make a new file name
					fileName = Path.Combine(path, fn + "_" + (newIndex++) + ext);
				}
			}

			// Return the new and unique file name
			return fileName;
		}

        /// <summary>
        /// Determine if the content in the path is accessible
        /// </summary>
        ///<param name="pathName">The folder or directory to test</param>
        /// <param name="canWrite">true if the directory is to be written to</param>
        public static bool IsPathValid(string pathName, bool canWrite)
        {
            // Check if path exists
            if (String.IsNullOrEmpty(pathName) || !Directory.Exists(pathName))
            {
                // A null, empty or missing folder is never valid.
                return false;
            }

            if (!canWrite)
            {
                // For reading, the folder existing is enough; its contents are not opened.
                return true;
            }

            // Check if we can write to the folder
            try
            {
                // Get an random file name
                var testFile = GetUniqueFileName(Path.Combine(pathName, Path.GetRandomFileName()));

                // Try and create and write to a file
                using (File.CreateText(testFile)) { }

                // Delete the file created
                File.Delete(testFile);

                // Return success if it can write to the folder
                return true;
            }
            catch (Exception)
			{
				// Any failure to create or delete the probe file counts as not writable.
				return false;
			}
        }
    }
}
