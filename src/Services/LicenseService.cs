/*
 * Decides whether converting one named file type to another is allowed. Both names are lowercased
 * and mapped to single-character ids by two switches, and only a target that maps to 'A' is passed
 * to the native ts_utils check; every other known pair passes without a native call. Unknown or
 * empty names and any exception give false. A nonzero native result is logged through
 * LogService.Warning, which writes only when LogLevel exceeds 1, before false is returned.
 */
using System;
using System.Runtime.InteropServices;

namespace ConfigurationManager.Services
{
	/// <summary>
	/// 	<para>Tells us whether a particular combination of translators is properly licensed.</para>
	/// </summary>
    static class LicenseService
	{
		/// <summary>
        /// Check the license validity.
		/// </summary>
		/// <param name="from">The input file type</param>
		/// <param name="to">The output file type</param>
        /// <returns></returns>
        public static bool Check(string from, string to)
        {
            // Null or empty on either side fails before any lookup, so neither switch nor the
            // native library is reached.
            if (String.IsNullOrEmpty(from) || String.IsNullOrEmpty(to))
            {
                return false;
            }

            // Invariant lowercasing lets "NX" and "nx" hit the same case, and the lowered names
            // are the ones shown in the warning text.
            from = from.ToLowerInvariant();
            to = to.ToLowerInvariant();

			try
			{
                // Input
                char inputId;
                // "catia6" and "mcad" both map to 'Y', so they pass identical ids to the native
                // check.
                switch (from)
                {
					case "3dpdf":
                        inputId = 'A';
                        break;

					case "cadds":
                        inputId = '0';
				        break;

					case "catia":
                        inputId = '1';
				        break;

                    case "catia5":
                        inputId = 'y';
                        break;

                    case "catia5i":
                        inputId = 'b';
				        break;

                    case "catia6":
                        inputId = 'Y';
				        break;

					case "creo":
                        inputId = 'm';
				        break;

				    case "jt":
                        inputId = 'i';
				        break;

					case "mcad":
                        inputId = 'Y';
				        break;

					case "nx":
                        inputId = '5';
				        break;

					case "solidworks":
                        inputId = 'f';
				        break;

                    default:
                        return false;
                }

                // Output
                char outputId;
                // The output switch also accepts "creoview" and "productview", both mapped to 'j';
                // neither is accepted as a source, so either name as from returns false.
                switch (to)
                {
					case "3dpdf":
                        outputId = 'A';
                        break;

                    case "cadds":
                        outputId = '0';
				        break;

					case "catia":
                        outputId = '1';
				        break;

                    case "catia5":
                        outputId = 'y';
                        break;

                    case "catia5i":
                        outputId = 'b';
				        break;

                    case "catia6":
                        outputId = 'Y';
				        break;

					case "creo":
                        outputId = 'm';
				        break;

					case "creoview":
                        outputId = 'j';
				        break;

                    case "jt":
                        outputId = 'i';
				        break;

					case "mcad":
                        outputId = 'Y';
				        break;

					case "nx":
                        outputId = '5';
				        break;

                    case "productview":
                        outputId = 'j';
				        break;

					case "solidworks":
                        outputId = 'f';
				        break;

                    default:
                        return false;
                }

                // No licensing required.
                if (outputId != 'A')
                    return true;
            
                // Check the license for 3D PDF output.
				var result = ts_utils_check(inputId, outputId);

                // If 0 then success
                if (result == 0)
                {
                    return true;
                }
                // Get the error message and log it
                var ptr = ts_utils_error();
                // A null pointer from ts_utils_error falls back to the numeric code, so a result
                // of 3 gives "License failure id=3"; otherwise the pointer is read as an ANSI
                // string.
                var description = ptr == IntPtr.Zero ? "License failure id=" + result : Marshal.PtrToStringAnsi(ptr);
                LogService.Warning(String.Format("License check for {0} to {1}: {2}", from, to, description));
                
                return false;
            }
            catch
			{
			}

            // Reached only when something in the try throws, for example when the native library
            // cannot be loaded or called; the exception is swallowed and the pair counts as
            // unlicensed.
            return false;
        }

        #region Native Routines

        /// <summary>
        /// Verify that the license is OK.
        /// </summary>
        /// <param name="from">The input</param>
        /// <param name="to">The output</param>
        /// <returns></returns>
		[DllImport("ts_utils.dll", EntryPoint = "ts_utils_check")]
		private static extern int ts_utils_check(char from, char to);

        /// <summary>
        /// Get an error description.
        /// </summary>
        /// <returns></returns>
		[DllImport("ts_utils.dll", EntryPoint = "ts_utils_error")]
		private static extern IntPtr ts_utils_error();

		#endregion
    }
}
