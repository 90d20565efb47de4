/*
 * Declares the interfaces of the configuration model and nothing else. Translators (ICADverter)
 * are grouped by ITranslators into read legs, write legs and direct translators. Each translator
 * exposes an IConfigDefinition whose IConfigPage pages hold IConfigPageData options, and those
 * options hold IConfigDataItem entries and child options. Each translator also keeps its saved
 * IUserOptions sets, made of IPageItem pages of IDataItem name/command pairs. Lookup methods such
 * as GetReadLegForFile and GetDirectTranslator return ICADverter references, so callers move from
 * a format name or file name to a translator and then to its definition and options.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ConfigurationManager.Model
{
	#region ConfigDataItem

	public interface IConfigDataItem : ICloneable
	{
		string Name {
			get;
		}
		string Command {
			get;
		}
		/// <summary>
		/// Redeclared with new so that ToString is part of the contract; a public ToString override
		/// on the implementing class satisfies it, and calls made through an IConfigDataItem
		/// reference bind to this member.
		/// </summary>
		new string ToString ();
	}

	#endregion // ConfigDataItem

	#region ConfigPageData

	/// <summary>
	/// Extends INotifyPropertyChanged so bindings can be told when the settable members Value and
	/// IsEnabled change.
	/// </summary>
	public interface IConfigPageData : System.ComponentModel.INotifyPropertyChanged, ICloneable
	{
		string Name {
			get;
		}
		string Description {
			get;
		}
		OptionType Type {
			get;
		}
		string Value {
			get;
			set;
		}
		string Command {
			get;
		}
		bool CanReset {
			get;
		}
		/// <summary>
		/// Items is observable, so adds and removes are announced to bound views.
		/// </summary>
		ObservableCollection<IConfigDataItem> Items {
			get;
		}
		/// <summary>
		/// Children is a plain List, unlike Items, so adding to it raises no collection-change
		/// notification.
		/// </summary>
		List<IConfigPageData> Children {
			get;
		}
		bool IsEnabled {
			get;
			set;
		}
		string CommandValue ();
		void AddOption (IConfigPageData data);
		void AddItem (IConfigDataItem item);
		void Reset ();
		bool SetValueFromCommand (string command);
		void SetWhenEnabled (string value);
		bool CanReload ();
		void Reload ();
		void Clear ();
		void SaveMaskFile ();
	}

	#endregion // ConfigPageData

	#region ConfigPage

	public interface IConfigPage : ICloneable, IDisposable
	{
		/// <summary>
		/// The event carries no arguments, so handlers must read the page's state again to see what
		/// changed.
		/// </summary>
		event Action Changed;
		string Name {
			get;
		}
		bool CanReset {
			get;
			set;
		}
		bool CanReload {
			get;
			set;
		}
		ObservableCollection<IConfigPageData> Options {
			get;
		}
		void AddOption (IConfigPageData data);
		void Reset ();
		void Reload ();
		void Clear ();
	}

	#endregion // ConfigPage

	#region ConfigDefinition

	/// <summary>
	/// Each definition belongs to one translator. TranslatorType and the three Is* flags describe
	/// its direction as a read leg, a write leg or a direct translator.
	/// </summary>
	public interface IConfigDefinition : ICloneable, IDisposable
	{
		/// <summary>
		/// Parameterless like IConfigPage.Changed; subscribers re-read Pages and the other
		/// properties.
		/// </summary>
		event Action DefinitionChanged;
		string Title {
			get;
		}
		string Help {
			get;
		}
		string Icon {
			get;
		}
		string IconWrite {
			get;
		}
		string Name {
			get;
		}
		string CADSystem {
			get;
		}
		string CADSystemWrite {
			get;
		}
		string CADFamily {
			get;
		}
		string CADFamilyWrite {
			get;
		}
		string Filter {
			get;
		}
		string FilterWrite {
			get;
		}
		string ExcludeWrite {
			get;
		}
		TranslatorType TranslatorType {
			get;
		}
		bool IsReadLeg {
			get;
		}
		bool IsWriteLeg {
			get;
		}
		bool IsDirect {
			get;
		}
		ObservableCollection<IConfigPage> Pages {
			get;
		}
		string GetFileExtension ();
		string FileFilterWrite ();
		bool AcceptFamily (string family);
	}

	#endregion // ConfigDefinition

	#region ITranslators

	/// <summary>
	/// Lookups go by CAD format name, by file name or by a read/write pair of formats, and each
	/// returns the matching ICADverter.
	/// </summary>
	public interface ITranslators
	{
		bool HasTranslators {
			get;
		}
		List<ICADverter> ReadLegs {
			get;
		}
		List<ICADverter> WriteLegs {
			get;
		}
		List<ICADverter> DirectTranslators {
			get;
		}
		string[] GetFilters ();
		ICADverter GetReadLegForFile (string fileName);
		ICADverter GetReadLegForName (string CADFormat);
		ICADverter GetWriteLegForName (string CADFormat);
		ICADverter GetDirectTranslator (string readFormat, string writeFormat);
		ICADverter GetCADverterFromName (string CADName);
		ICADverter GetPSOWrite ();
		ICADverter GetPSORead ();
		string GetReadCADverterName (string CADFormat);
		string GetWriteCADverterName (string CADFormat);
		string GetDirectCADverterName (string readFormat, string writeFormat);
		string GetValidUserConfigName (string name);
		string[] GetUserConfigCommands (ICADverter cadverter, string configName);
	}

	#endregion // ITranslators

	#region IUserOptions

	/// <summary>
	/// A named, saved set of option commands for one translator. The CADverter property is
	/// read-only; Name and Description can be changed.
	/// </summary>
	public interface IUserOptions
	{
		string CADverter {
			get;
		}
		string Name {
			get;
			set;
		}
		string Description {
			get;
			set;
		}
		ObservableCollection<IPageItem> Pages {
			get;
		}
		bool IsEmpty {
			get;
		}
		void Clear ();
		IPageItem AddPage (string name);
		void AddData (IPageItem page, string name, string command);
		void Remove ();
		string[] GetCommands ();
		void Save ();
	}

	#endregion // IUserOptions

	#region ICADverter

	public interface ICADverter
	{
		string CADverterName {
			get;
		}
		string Name {
			get;
		}
		string Family {
			get;
		}
		string ReadName {
			get;
		}
		Uri Image {
			get;
		}
		Uri ImageWrite {
			get;
		}
		/// <summary>
		/// Holds the saved option sets that belong to this translator.
		/// </summary>
		ObservableCollection<IUserOptions> ConfigOptions {
			get;
		}
		IConfigDefinition ConfigDefinition {
			get;
		}
		bool AcceptFamily (string family);
	}

	#endregion // ICADverter

	#region UserConfigModel

	/// <summary>
	/// A mutable name/command pair, the smallest unit of a saved option set.
	/// </summary>
	public interface IDataItem
	{
		string Name {
			get;
			set;
		}
		string Command {
			get;
			set;
		}
	}

	public interface IPageItem
	{
		string Name {
			get;
			set;
		}
		/// <summary>
		/// Data is settable and may be null until assigned, so whoever creates a page must supply
		/// the list.
		/// </summary>
		List<IDataItem> Data {
			get;
			set;
		}
	}

	#endregion // UserConfigModel
}
