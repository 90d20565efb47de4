using System;
using System.IO;

namespace ConfigurationManager.Services
{
	/// <summary>
	/// 	<para>Holds the various paths used by ConfigurationManager.</para>
	/// </summary>
	static class Settings
	{
		#region Initialisation

        /// <summary>
        /// Initialise the locations for all the settings.
        /// </summary>
        /// <param name="tsInst">The installation root folder</param>
        /// <param name="theoremProps">The property service</param>
        public static void Initialise(string tsInst, TheoremPropsService theoremProps)
        {
            // Initialise must run before any property is read, because they are all null until
            // then. IconPath is built from ConfigPath, so ConfigPath has to be set first.
            ConfigPath = Path.Combine(tsInst, "data", "config");                   // Where the configuration files are.
            IconPath = Path.Combine(ConfigPath, "icons");                   // Where all the icons are.
            
            // Per-user roaming folder, e.g. "%APPDATA%\theorem".
            AppDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "theorem");

            // See if there is an override for the CatView executable.
            CatViewExecutable = theoremProps.GetProperty("Theorem.TransExecute.CatView");
            
            // See if there is an override for the common configurations
        	CommonConfigPath = theoremProps.GetProperty("Theorem.CommonConfigurations");

            // See if there is an override for the shipped configurations
            ShippedConfigPath = theoremProps.GetProperty("Theorem.ShippedConfigurationsPath");

            bool wtcc;
            // A missing or non-boolean value leaves the flag unchanged, which is false unless an
            // earlier call set it. ReadShipped below follows the same rule.
            if (bool.TryParse(theoremProps.GetProperty("Theorem.WriteToCommonConfigurations"), out wtcc))
            {
                CanWriteCommon = wtcc;
            }

            bool rsc;
            if (bool.TryParse(theoremProps.GetProperty("Theorem.ReadShippedConfigurations"), out rsc))
            {
                ReadShipped = rsc;
            }

            // This must follow the flag parsing. When common configurations are writable, user
            // options go to the common folder; otherwise they go to "configure" under AppDataPath.
            UserConfigPath = CanWriteCommon ? CommonConfigPath : Path.Combine(AppDataPath, "configure");
        }
		#endregion

		#region Properties
		
		/// <summary>
		/// Gets the application data path.
		/// </summary>
        public static string AppDataPath { get; private set; }

		/// <summary>
		/// Gets the Bin path.
		/// </summary>
        public static string BinPath { get; private set; }

        /// <summary>
        /// Gets a value indicating whether we can write to the common configurations directory.
        /// </summary>
        public static bool CanWriteCommon { get; private set; }

        /// <summary>
        /// Gets a value indicating whether we can read from the "Shipped Configuration" directory.
        /// </summary>
		public static bool ReadShipped { get; private set; }

        /// <summary>
        /// Gets the CatView executable.
        /// </summary>
        public static string CatViewExecutable { get; private set; }

        /// <summary>
        /// Gets the shared configurations area.
        /// </summary>
        public static string CommonConfigPath { get; private set; }

        /// <summary>
        /// Gets the shipped configurations area.
        /// </summary>
        public static string ShippedConfigPath { get; private set; }

		/// <summary>
		/// Gets the config path.
		/// </summary>
        public static string ConfigPath { get; private set; }

		/// <summary>
		/// Gets the icon path.
		/// </summary>
        public static string IconPath { get; private set; }

        /// <summary>
        /// The current user configurations area.
        /// </summary>
        public static string UserConfigPath { get; private set; }


        #endregion
	}
}
