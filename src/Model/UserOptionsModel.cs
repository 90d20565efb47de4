/*
 * Holds one named set of translator option commands, grouped into pages of name/command pairs, and
 * stores it as an XML file checked against options.dtd. One constructor builds a new set from a
 * name and description, or the read-only default set when the name is null. The other constructor
 * loads an existing file through ReadXMLFile, which walks the <options>, <page> and <data>
 * elements. AddPage and AddData edit only memory. Changes reach disk through WriteXMLFile, which
 * runs on Save and whenever Description is set. Renaming moves the file, and GetCommands flattens
 * every page into one command list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml;

namespace ConfigurationManager.Model
{
	#region UserConfigModel

	internal class UserOptionsModel : MVVM.PropertyNotifyBase, IUserOptions
	{
		#region Constants

		public const string USER_DEFINED = "<user-defined>";
		public const string DEFAULT = "<default>";
		public const string USER_CONFIG_DTD = "options.dtd";

		// XML Elements
		const string E_OPTIONS = "options";
		const string E_PAGE = "page";
		const string E_DATA = "data";

		// XML Attributes
		const string A_NAME = "name";
		const string A_DESC = "description";
		const string A_CMD = "command";

		#endregion // Constants

		#region Fields

		/// <summary>
		/// Path of the backing XML file; null for the default set built from a null name.
		/// </summary>
		string _fileName;
		string _name;
		string _cadverter;
		string _description;
		bool _isReadOnly;

		readonly ObservableCollection<IPageItem> _pages = new ObservableCollection<IPageItem> ();

		#endregion // Fields

		#region Constructors

		public UserOptionsModel (string cadverter, string name, string description)
		{
			_cadverter = cadverter;
			// _fileName stays null on this path, so Remove does nothing and a later rename changes
			// only the name.
			if (name == null) {
				// Special case - default options from 'cadverters'
				_name = DEFAULT;
				_description = "Run the translator with default options";
				_isReadOnly = true;
				return;
			}

			_name = name;
			_description = description;
			_isReadOnly = false;
			// Every character that is invalid in a file name becomes '_', so a name such as "a/b"
			// is stored as "a_b.xml" under UserConfigPath.
			string file = _name + ".xml";
			foreach (char ch in Path.GetInvalidFileNameChars ()) {
				if (file.Contains (ch.ToString ()))
					file = file.Replace (ch, '_');
			}
			_fileName = Path.Combine (Services.Settings.UserConfigPath, file);
		}

		/// <summary>
		/// The set's name comes from the file name without extension, while CADverter and
		/// Description come from the file's attributes. Any read or validation exception leaves
		/// this constructor uncaught.
		/// </summary>
		public UserOptionsModel (string xmlFile, bool isReadOnly)
		{
			_fileName = xmlFile;
			_isReadOnly = isReadOnly;
			_name = Path.GetFileNameWithoutExtension (xmlFile);
			ReadXMLFile (xmlFile);
		}

		#endregion // Constructors

		#region Properties

		public string CADverter {
			get { return _cadverter; }
		}

		public bool IsReadOnly {
			get { return _isReadOnly; }
		}

		public string Name {
			get { return _name; }
			// The new name is first passed through GetValidUserConfigName. The file is renamed
			// when it already exists, and an unsaved set takes the new path for its first save.
			set {
				if (_name != value) {
					_name = Services.TranslatorService.Instance.GetValidUserConfigName (value);
					string file = Path.Combine (Services.Settings.UserConfigPath, _name + ".xml");
					if (_fileName != null && File.Exists (_fileName)) {
						// File.Move throws if a file already exists at the new path, and by then
						// _name has already taken the new value.
						File.Move (_fileName, file);
					}
					if (_fileName != null) {
						_fileName = file;
					}
					OnPropertyChanged ("Name");
				}
			}
		}

		/// <summary>
		/// Unlike page edits, this setter writes the whole file at once, and it does so even when
		/// the value is unchanged.
		/// </summary>
		public string Description {
			get { return _description; }
			set {
				_description = value;
				WriteXMLFile ();
				OnPropertyChanged ("Description");
			}
		}

		public ObservableCollection<IPageItem> Pages {
			get { return _pages; }
		}

		/// <summary>
		/// Counts pages only, so a single page with no data items already makes the set non-empty.
		/// </summary>
		public bool IsEmpty {
			get { return _pages.Count == 0; }
		}

		#endregion // Properties

		#region IUserConfig

		/// <summary>
		/// Clears memory only; the file keeps its old content until Save.
		/// </summary>
		public void Clear ()
		{
			_pages.Clear ();
		}

		public IPageItem AddPage (string name)
		{
			PageItem page = new PageItem ();
			page.Name = name;
			page.Data = new List<IDataItem> ();
			Pages.Add (page);
			return page;
		}

		/// <summary>
		/// page.Data must already be a list, as AddPage and ReadPage make it. DataItem is a struct,
		/// so the item is fully filled in before it is boxed into the list.
		/// </summary>
		public void AddData (IPageItem page, string name, string command)
		{
			DataItem item = new DataItem ();
			item.Name = name;
			item.Command = command;
			page.Data.Add (item);
		}

		/// <summary>
		/// Deletes the file only; the pages stay in memory and a later Save writes them again.
		/// </summary>
		public void Remove ()
		{
			if (_fileName != null && File.Exists (_fileName))
				File.Delete (_fileName);
		}

		/// <summary>
		/// Pages are cast to PageItem and items to DataItem. Two pages with 2 and 1 items give 3
		/// commands, in page order and then item order.
		/// </summary>
		public string[] GetCommands ()
		{
			var commands = new List<string> ();

			foreach (PageItem page in _pages) {
				foreach (DataItem item in page.Data) {
					commands.Add (item.Command);
				}
			}

			return commands.ToArray();
		}

		public void Save ()
		{
			WriteXMLFile ();
		}

		#endregion // IUserConfig

		#region IO

		/// <summary>
		/// FileMode.Create truncates any existing file, so each call rewrites the whole set. The
		/// set's name is not written; it is recovered from the file name on load.
		/// </summary>
		private void WriteXMLFile ()
		{
			using (FileStream fs = new FileStream (_fileName, FileMode.Create, FileAccess.Write, FileShare.None)) {
				using (XmlWriter xml = XmlWriter.Create (fs)) {
					xml.WriteStartDocument (); // <?xml version="1.0" encoding="UTF-8"?>
					xml.WriteDocType (E_OPTIONS, null, USER_CONFIG_DTD, null);
					xml.WriteStartElement (E_OPTIONS);
					// The translator is stored in the name attribute, which ReadXMLFile reads back
					// into _cadverter.
					xml.WriteAttributeString (A_NAME, _cadverter);
					xml.WriteAttributeString (A_DESC, _description);

					foreach (PageItem page in _pages) {
						xml.WriteStartElement (E_PAGE);
						xml.WriteAttributeString (A_NAME, page.Name);

						foreach (DataItem item in page.Data) {
							xml.WriteStartElement (E_DATA);
							xml.WriteAttributeString (A_NAME, item.Name);
							xml.WriteAttributeString (A_CMD, item.Command);
							xml.WriteEndElement (); // </data>
						}

						xml.WriteEndElement (); // </page>
					}

					xml.WriteEndElement (); // </options>
					xml.WriteEndDocument ();
				}
			}
		}

		/// <summary>
		/// Any parse or validation error reaches the caller, which skips the file.
		/// </summary>
		private void ReadXMLFile (string xmlFile)
		{
			XmlReaderSettings xmlSettings = new XmlReaderSettings ();
			xmlSettings.ValidationType = ValidationType.DTD;
			xmlSettings.DtdProcessing = DtdProcessing.Parse;
			xmlSettings.XmlResolver = new XmlUrlResolver ();
			xmlSettings.IgnoreComments = true;
			xmlSettings.IgnoreWhitespace = true;

			// The current directory is process-wide; it is switched to the file's folder so the
			// relative options.dtd reference is found there, and restored in finally.
			var currentJob = Directory.GetCurrentDirectory ();
			// Expects a directory separator in the path. Without one, LastIndexOf returns -1 and
			// Substring throws before the try block, so the exception reaches the caller.
			Directory.SetCurrentDirectory (xmlFile.Substring (0, xmlFile.LastIndexOf (Path.DirectorySeparatorChar)));
			try {
				using (FileStream fs = new FileStream (xmlFile, FileMode.Open, FileAccess.Read, FileShare.Read)) {
					using (XmlReader xml = XmlReader.Create (fs, xmlSettings)) {
						while (xml.Read ()) {
							if (xml.NodeType == XmlNodeType.Element) {
								if (xml.Name != E_OPTIONS)
									throw new Exception ("Invalid Options XML file format - expected <options> but found <" + xml.Name + ">: " + xml.BaseURI);

								// With exactly two attributes and any unknown name rejected below,
								// the element must carry exactly name and description.
								if (!xml.HasAttributes || xml.AttributeCount != 2) // Must have two attributes: cadverter + description
									throw new Exception ("Invalid Options XML file format - node <options> must contain two attributes: " + xml.BaseURI);

								xml.MoveToFirstAttribute ();
								do {
									switch (xml.Name) {
									case A_NAME:
										_cadverter = xml.Value;
										break;
									case A_DESC:
										_description = xml.Value;
										break;
									default:
										throw new Exception ("Error processing " + xml.BaseURI + " (unknown attribute: " + xml.Name + ")");
									}
								} while (xml.MoveToNextAttribute ());

								// Consumes the rest of the document. ReadPage reads each page
								// subtree to its end, so this loop resumes after </page> and
								// nested <data> elements never reach the page check here.
								while (xml.Read ()) {
									if (xml.NodeType == XmlNodeType.Element) {
										if (xml.Name != E_PAGE)
											throw new Exception ("Invalid Options XML file format - expected <page> but found <" + xml.Name + ">: " + xml.BaseURI);

										if (!xml.HasAttributes || xml.AttributeCount != 1) // Must have a single attribute: name
											throw new Exception ("Invalid Options XML file format - node <page> must contain one attribute: " + xml.BaseURI);

										_pages.Add (ReadPage (xml.ReadSubtree ()));
									}
								}
							}
						}
					}
				}
			} finally {
				Directory.SetCurrentDirectory (currentJob);
			}
		}

		private PageItem ReadPage (XmlReader xml)
		{
			// A subtree reader starts before its root, so this first Read lands on <page> itself.
			xml.Read (); // read past first element
			if (!xml.HasAttributes || xml.AttributeCount != 1) // Must have a single attributes
				throw new Exception ("Invalid Options XML file format - node <page> must contain one attributes: " + xml.BaseURI);

			xml.MoveToFirstAttribute ();
			if (xml.Name != A_NAME)
				throw new Exception ("Invalid Options XML file format - expected attribute 'name' but found '" + xml.Name + "' in file: " + xml.BaseURI);

			PageItem page = new PageItem ();
			page.Data = new List<IDataItem> ();
			page.Name = xml.Value;

			// The subtree reader ends at </page>, and every element inside the page must be
			// <data>.
			while (xml.Read ()) {
				if (xml.NodeType == XmlNodeType.Element) {
					if (xml.Name != E_DATA)
						throw new Exception ("Invalid Options XML file format - expected <data> but found <" + xml.Name + ">: " + xml.BaseURI);

					if (!xml.HasAttributes || xml.AttributeCount != 2) // Must have two attributes
						throw new Exception ("Invalid Options XML file format - node <data> must contain two attributes: " + xml.BaseURI);

					// Both attributes are assigned before Add because the struct is copied into
					// the list; later changes to item would not reach the stored copy.
					DataItem item = new DataItem ();
					xml.MoveToFirstAttribute ();
					do {
						switch (xml.Name) {
						case A_NAME:
							item.Name = xml.Value;
							break;
						case A_CMD:
							item.Command = xml.Value;
							break;
						default:
							throw new Exception ("Error processing " + xml.BaseURI + " (unknown attribute: " + xml.Name + ")");
						}
					} while (xml.MoveToNextAttribute ());

					page.Data.Add (item);
				}
			}

			return page;
		}

		#endregion // IO

		#region Item

		/// <summary>
		/// A value type: each assignment copies it, and List&lt;IDataItem&gt; holds boxed copies
		/// that the foreach loops unbox into fresh copies.
		/// </summary>
		public struct DataItem : IDataItem
		{
			public string Name {
				get;
				set;
			}

			public string Command {
				get;
				set;
			}
		}

		#endregion // Item

		#region Page

		/// <summary>
		/// Data is null until assigned; AddPage and ReadPage always set it before the page is used.
		/// </summary>
		public class PageItem : IPageItem
		{
			public string Name {
				get;
				set;
			}

			public List<IDataItem> Data {
				get;
				set;
			}
		}

		#endregion // Page
	}

	#endregion // UserConfigModel
}
