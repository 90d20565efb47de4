/*
 * Declares the shared enumerations: the direction a translator converts, the kind of value an
 * option holds, and an assembly-internal start-up result.
 */
namespace ConfigurationManager.Model
{
	#region types

	public enum TranslatorType
	{
		ReadLeg,
		WriteLeg,
		Direct,
	}

	public enum OptionType
	{
		Flag,
		Bool,
		Text,
		Int,
		Float,
		Choice,
		ExtChoice,
		Menu,
		Layers,
		File,
		RFile,
		WFile,
		MFile,
		Path,
		Paths,
		CatMod,
		CatSet,
		FileList,
		TemplateList,
		TemplateSelection,
		Password
	}

	internal enum StartCondition
	{
		Ok,
		NoConfigFiles,
		NoExecutables,
		NoDefinitions,
		NoLicense
	}

	#endregion
}
