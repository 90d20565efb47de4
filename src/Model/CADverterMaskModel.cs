/*
 * Holds a translator's entity, layer, set and tag masks plus its no-show, filter and drawing
 * options, and converts them to and from a line-based mask file. LoadMaskFile resets all state
 * through Clear, then reads each line as an ON, OFF or ONLY keyword followed by an option word,
 * storing 2 for ONLY, 1 for ON and 0 for OFF. SaveMaskFile writes the state back in forms
 * LoadMaskFile accepts. The nested Mask class keeps one default plus per-name values for a single
 * category, and the public properties and GetEntityMask/SetEntityMask read or replace those values
 * between a load and a save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ConfigurationManager.Services;

namespace ConfigurationManager.Model
{
    class CADverterMaskModel
    {
        /// <summary>
        /// Display labels for the mask options; the class itself neither reads nor writes them.
        /// </summary>
        public const string ENTITIES = "Entity Types Translated";
        public const string LAYERS = "Layers Translated";
        public const string FILTER = "Filter Layers using filter";
        public const string GEOMETRY = "Convert NO SHOW Geometry";
        public const string GEOMETRY_LAYER = "Convert NO SHOW Geometry to layer";
        public const string STRUCTURE = "Convert NO SHOW Structure";
        public const string PMI = "Convert NO SHOW PMI";
        public const string DRAWINGS = "Convert ALL Drawings";
        public const string NAMED_DRAWING = "Convert Named Drawing";

        /// <summary>
        /// Three-letter entity codes that LoadMaskFile accepts as a second word; a line such as "ON
        /// LINES" is cut to "LIN", found here and stored under that code.
        /// </summary>
        private readonly string[] _Entities =
        {
            "POI", "LIN", "ARC", "CON", "CUR", "BCU", "NCU", "SUR",
            "BSU", "NSU", "FAC", "SOL", "CSG", "BRE", "ISO",
            "DIM", "DTX", "TEX", "DPO", "DLI", "DCI", "DAX", "DCU", "DEL", "DPA", "DHY",
            "AXI", "PIP", "GPR", "STR", "CST", "SKI"
        };

        /// <summary>
        /// One Mask per category, each tagged with the word GetMask writes into its lines. In this
        /// class only _ents and _lays receive per-name values; _sets and _tags only get defaults,
        /// from "ALL SET" and "ALL TAG" lines.
        /// </summary>
        private readonly Mask _ents = new Mask("ENT");
        private readonly Mask _lays = new Mask("LAY");
        private readonly Mask _sets = new Mask("SET");
        private readonly Mask _tags = new Mask("TAG");

        /// <summary>
        /// Uses 0 for off, 1 for on and a negative number for a layer, where -1 - n stands for
        /// layer n, so layer 0 is -1 and layer 5 is -6. It starts at 0, unlike the fields below.
        /// </summary>
        private int _noShowGeom;
        /// <summary>
        /// -1 means unset, so SaveMaskFile writes no line; 0, 1 and 2 are OFF, ON and ONLY as read
        /// from the file.
        /// </summary>
        private int _noShowStruct = -1;
        private int _noShowPMI = -1;
        private int _drawings = -1;
        /// <summary>
        /// Null when no FILTER line was read; an empty string still counts as a filter for
        /// IsLayerFilterMasked and SaveMaskFile.
        /// </summary>
        private string _filterName;

        /// <summary>
        /// _drawing holds the name from an "ON DRA name" line and is null after Clear. _fileName is
        /// the last path given to LoadMaskFile or SaveMaskFile, set even when the file is missing
        /// or the name is blank.
        /// </summary>
        private string _drawing;
        private string _fileName;

        public CADverterMaskModel()
        {
        }

        /// <summary>
        /// Gets the layer lines joined by ';', for example "ON ALL LAY;OFF LAY A,B"; setting it
        /// replaces every layer value by parsing a string of that form.
        /// </summary>
        public string LayerMask
        {
            get { return _lays.GetMaskString(); }
            set { _lays.SetMaskString(value); }
        }

        public string FilterMask
        {
            get { return _filterName; }
            set { _filterName = value; }
        }

        /// <summary>
        /// Exposes the raw geometry value, including the negative layer encoding; setting it skips
        /// the 0/1 mapping that NoShowGeomMasked applies.
        /// </summary>
        public int NoShowMask
        {
            get { return _noShowGeom; }
            set { _noShowGeom = value; }
        }

        public string Drawing
        {
            get { return _drawing; }
            set { _drawing = value; }
        }

        public string FileName
        {
            get { return _fileName; }
        }

        public bool IsEntityMasked
        {
            get { return _ents.IsMasked(); }
        }

        public bool IsLayersMasked
        {
            get { return _lays.IsMasked(); }
        }

        public bool IsLayerFilterMasked
        {
            get { return _filterName != null; }
        }

        /// <summary>
        /// True for on, for ONLY (2) and for any layer setting, since only 0 counts as off; setting
        /// it drops a layer number back to 0 or 1.
        /// </summary>
        public bool NoShowGeomMasked
        {
            get { return _noShowGeom != 0; }
            set { _noShowGeom = (value ? 1 : 0); }
        }

        /// <summary>
        /// This getter and the next two treat only 1 as true, so an ONLY value (2) and an unset
        /// field (-1) both report false.
        /// </summary>
        public bool NoShowStructMasked
        {
            get { return _noShowStruct == 1; }
            set { _noShowStruct = (value ? 1 : 0); }
        }

        public bool NoShowPMIMasked
        {
            get { return _noShowPMI == 1; }
            set { _noShowPMI = (value ? 1 : 0); }
        }

        public bool DrawingMasked
        {
            get { return _drawings == 1; }
            set { _drawings = (value ? 1 : 0); }
        }

        /// <summary>
        /// Builds a comma-separated list of the names of items whose Command is exactly 1 (ON) in
        /// the entity mask; ONLY, OFF and commands with no value (GetValue gives -2) are left out.
        /// Each item is cast to ConfigDataItemModel, so any other IConfigDataItem type throws.
        /// Example: LIN=1 and ARC=0 with names "Lines" and "Arcs" give "Lines".
        /// </summary>
        public string GetEntityMask(IConfigDataItem[] items)
        {
            string entityMask = "";
            foreach (ConfigDataItemModel model in items)
            {
                if (_ents.GetValue(model.Command) == 1)
                {
                    entityMask += (entityMask.Length == 0 ? "" : ",") + model.Name;
                }
            }
            return entityMask;
        }

        /// <summary>
        /// Replaces the entity mask with OFF for everything by default and ON for each
        /// comma-separated name. Names are not trimmed, so "LIN, ARC" stores " ARC". A null or
        /// empty string leaves only the OFF default, which saves as "OFF ALL ENT".
        /// </summary>
        public void SetEntityMask(string mask)
        {
            _ents.Clear();
            _ents.SetDefault(0);
            if (mask != null && mask.Length > 0)
            {
                string[] ents = mask.Split(',');
                for (int i = 0; i < ents.Length; i++)
                    _ents.SetValue(ents[i], 1);
            }
        }

        /// <summary>
        /// Uses the same encoding as an "ON NOSHOW LAY n" line: value 3 gives -4, which
        /// SaveMaskFile writes back as layer 3.
        /// </summary>
        public void SetNoShowGeomLay(int value)
        {
            _noShowGeom = -1 - value;
        }

        /// <summary>
        /// Clear runs first, so a missing file leaves the default state and not the previous mask.
        /// Lines are split on single spaces, so two spaces in a row yield an empty word. Any
        /// failure during the read is logged rather than thrown, and lines applied before it stay
        /// in effect.
        /// </summary>
        public void LoadMaskFile(string fileName)
        {
            Clear();

            _fileName = fileName;

            if (!File.Exists(fileName)) 
                return;

            try
            {
                string line;
                string all, what, third;
                string[] words;
                int value;

                using (FileStream fs = new FileStream(_fileName,
                    FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    using (StreamReader sr = new StreamReader(fs))
                    {
                        while ((line = sr.ReadLine()) != null)
                        {
                            if (string.IsNullOrWhiteSpace(line))
                                continue;
                            // Only a '#' in the first column marks a comment; an indented '#' line
                            // is parsed as an option.
                            if (line.StartsWith("#"))
                                continue;

                            words = line.Split(' ');
                            if (words.Length > 1)
                            {
                                // The first word is matched whole and without regard to case; any
                                // other word gives -1, and the line is rejected with a warning
                                // below.
                                if (words[0].Equals("ONLY", StringComparison.OrdinalIgnoreCase))
                                    value = 2;
                                else if (words[0].Equals("ON", StringComparison.OrdinalIgnoreCase))
                                    value = 1;
                                else if (words[0].Equals("OFF", StringComparison.OrdinalIgnoreCase))
                                    value = 0;
                                else
                                    value = -1;

                                // Only the first three letters of the second word are compared, so
                                // "LAYERS" matches "LAY" and "DRAWING" matches "DRA"; a shorter
                                // second word is compared whole and matches none of them.
                                all = words[1].Length >= 3 ? words[1].Substring(0, 3).ToUpper() : words[1].ToUpper();

                                // The third word is likewise cut to three uppercase letters; when
                                // it is missing or shorter than three, third is null and matches
                                // no option.
                                if (words.Length > 2 && words[2].Length >= 3)
                                    third = words[2].Substring(0, 3).ToUpper();
                                else
                                    third = null;

                                if (value >= 0)
                                {
                                    // With no third word, ALL sets the default for both entities
                                    // and layers. "ON ALL DRA" sets the drawing flag as a DRA line
                                    // does but leaves the drawing name alone.
                                    if (all == "ALL")
                                    {
                                        if (words.Length == 2)
                                        {
                                            _ents.SetDefault(value);
                                            _lays.SetDefault(value);
                                        }
                                        else if (third == "ENT")
                                        {
                                            _ents.SetDefault(value);
                                        }
                                        else if (third == "LAY")
                                        {
                                            _lays.SetDefault(value);
                                        }
                                        else if (third == "DRA")
                                        {
                                            _drawings = value;
                                        }
                                        else if (third == "SET")
                                        {
                                            _sets.SetDefault(value);
                                        }
                                        else if(third == "TAG")
                                        {
                                            _tags.SetDefault(value);
                                        }
                                        else
                                        {
                                            LogService.Warning("Unknown Mask Option (invalid third word): " + line);
                                        }
                                    }
                                    else if (all == "LAY")
                                    {
                                        // Layer names keep the case written in the file, and a LAY
                                        // line with no third word is ignored; "OFF LAY A,B" stores
                                        // A=0 and B=0.
                                        if (words.Length > 2)
                                        {
                                            string[] layers = words[2].Split(',');
                                            for (int i = 0; i < layers.Length; i++)
                                                _lays.SetValue(layers[i], value);
                                        }
                                    }
                                    else if (all == "SET")
                                    {
                                        LogService.Warning("Unimplemented Mask Option: " + line);
                                    }
                                    else if (all == "TAG")
                                    {
                                        LogService.Warning("Unimplemented Mask Option: " + line);
                                    }
                                    else if (words[1].Equals("NOSHOW", StringComparison.OrdinalIgnoreCase))
                                    {
                                        // NOSHOW is matched as a whole word. Two words set
                                        // geometry, three pick GEO, STR or PMI by the third word,
                                        // and four set a geometry layer; any other word count or
                                        // third word is ignored without a warning.
                                        if (words.Length == 2)
                                            _noShowGeom = value;
                                        else if (words.Length == 3)
                                        {
                                            if (third == "GEO")
                                                _noShowGeom = value;
                                            else if (third == "STR")
                                                _noShowStruct = value;
                                            else if (third == "PMI")
                                                _noShowPMI = value;
                                        }
                                        else if (words.Length == 4)
                                        {
                                            // Only "LAY" as the third word with a number as the
                                            // fourth is taken, so "ON NOSHOW LAY 2" stores -3. The
                                            // ON/OFF/ONLY value is not used here, so "OFF NOSHOW
                                            // LAY 2" also stores -3.
                                            if (third == "LAY")
                                            {
                                                try
                                                {
                                                    int i = int.Parse(words[3]);
                                                    _noShowGeom = -1 - i;
                                                }
                                                catch (Exception e)
                                                {
                                                    LogService.Error("Failed to convert mask layer number: " + line + " - " + e.Message);
                                                }
                                            }
                                        }
                                    }

                                    else if (words[1].Equals("FILTER", StringComparison.OrdinalIgnoreCase))
                                    {
                                        // The filter name is the rest of the line rejoined with
                                        // single spaces. ON, OFF and ONLY all set the same filter.
                                        _filterName = "";
                                        for (int i = 2; i < words.Length; i++)
                                            _filterName += words[i] + " ";
                                        _filterName = _filterName.Trim();
                                    }
                                    else if (all == "DRA")
                                    {
                                        // Everything after DRA becomes the drawing name, so a bare
                                        // "ON DRA" gives an empty name, which SaveMaskFile writes
                                        // back as "ON DRA " with a trailing space.
                                        _drawings = value;
                                        _drawing = "";
                                        for (int i = 2; i < words.Length; i++)
                                            _drawing += words[i] + " ";
                                        _drawing = _drawing.Trim();
                                    }
                                    else if (_Entities.Contains(all))
                                    {
                                        // Reached last, so an entity is stored under its
                                        // three-letter form; for example "OFF SURFACES" stores
                                        // SUR=0.
                                        _ents.SetValue(all, value);
                                    }
                                    else
                                    {
                                        LogService.Warning("Unknown Mask Option (invalid second word): " + line);
                                    }
                                }
                                else
                                {
                                    LogService.Warning("Unknown Mask Option (invalid first word): " + line);
                                }
                            }
                            else
                            {
                                LogService.Warning("Unknown Mask Option: " + line);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogService.Error("Failed to load mask file data: " + e.Message);
            }
        }

        /// <summary>
        /// The name is stored even when blank, but then nothing is written. FileMode.Create
        /// replaces any existing file. Lines come out in the order entities, layers, sets, tags,
        /// no-show, filter and drawing. Failures are logged and then rethrown, unlike in
        /// LoadMaskFile.
        /// </summary>
        public void SaveMaskFile(string fileName)
        {
            _fileName = fileName;

            if (String.IsNullOrWhiteSpace(fileName))
                return;

            try
            {
                using (FileStream fs = new FileStream(fileName, 
                    FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    using (StreamWriter sr = new StreamWriter(fs))
                    {
                        foreach (string mask in _ents.GetMask())
                            sr.WriteLine(mask);
                        foreach (string mask in _lays.GetMask())
                            sr.WriteLine(mask);
                        foreach (string mask in _sets.GetMask())
                            sr.WriteLine(mask);
                        foreach (string mask in _tags.GetMask())
                            sr.WriteLine(mask);

                        // Geometry is written as a plain ON line for 1, or as a layer line for
                        // negative values, decoding -1 - n back to n, so -4 writes "ON NOSHOW LAY
                        // 3". The value 0 writes nothing.
                        if (_noShowGeom == 1)
                            sr.WriteLine("ON NOSHOW");
                        else if (_noShowGeom < 0)
                            sr.WriteLine("ON NOSHOW LAY "+(-_noShowGeom - 1));

                        // Structure and PMI lines are written only when the value is exactly 1.
                        if (_noShowStruct == 1)
                            sr.WriteLine("ON NOSHOW STR");

                        if (_noShowPMI == 1)
                            sr.WriteLine("ON NOSHOW PMI");

                        if (_filterName != null)
                            sr.WriteLine("ON FILTER " + _filterName);

                        // OFF is saved as "OFF DRA" and any other set state as "ON DRA", followed
                        // by the drawing name when there is one.
                        if (_drawings != -1)
                            sr.WriteLine((_drawings == 0 ? "OFF" : "ON") + " DRA" + (_drawing != null ? " " + _drawing : ""));
                    }
                }
            }
            catch (Exception e)
            {
                LogService.Error("Failed to save mask file data: " + e.Message);
                throw e;
            }
        }

        /// <summary>
        /// Restores the state a new instance starts with: no category values or defaults, geometry
        /// no-show 0, the other flags unset (-1), and no filter or drawing name.
        /// </summary>
        private void Clear()
        {
            _ents.Clear();
            _lays.Clear();
            _sets.Clear();
            _tags.Clear();
            _noShowGeom = 0;
            _noShowStruct = -1;
            _noShowPMI = -1;
            _drawings = -1;
            _filterName = null;
            _drawing = null;
        }

        /// <summary>
        /// Stores one category's mask: an optional default that applies to ALL, plus a value per
        /// name, where 2, 1 and 0 mean ONLY, ON and OFF and a default of -1 means none.
        /// </summary>
        private class Mask
        {
            private readonly string _type;
            private readonly Dictionary<string, int> _masks = new Dictionary<string, int>();
            private int _default = -1;

            public Mask(string sType)
            {
                _type = sType;
            }

            public void Clear()
            {
                _default = -1;
                _masks.Clear();
            }

            public bool IsMasked()
            {
                // A category counts as masked once it has a default or any named value, including
                // an OFF.
                return _default != -1 || _masks.Count > 0;
            }

            /// <summary>
            /// Joins the GetMask lines with ';', which is the format SetMaskString parses.
            /// </summary>
            public string GetMaskString()
            {
                string sMask = "";
                string[] masks = GetMask();
                for (int i = 0; i < masks.Length; i++)
                    sMask += (i > 0 ? ";" : "") + masks[i];
                return sMask;
            }

            /// <summary>
            /// Replaces all values from ';'-separated groups such as "ON ALL LAY;OFF LAY A,B".
            /// Every word is trimmed and uppercased, so names set here are uppercase, unlike names
            /// read by LoadMaskFile. Groups that do not start with ON, OFF or ONLY are skipped,
            /// including empty ones, and only ALL and LAY second words have any effect.
            /// </summary>
            public void SetMaskString(string sMask)
            {
                Clear();
                if (sMask != null && sMask.Length > 0)
                {
                    int value;
                    string[] sGroups = sMask.Split(';');
                    string[] masks;

                    for (int ii = 0; ii < sGroups.Length; ii++)
                    {
                        sGroups[ii] = sGroups[ii].Trim();
                        masks = sGroups[ii].Split(' ');
                        for (int jj = 0; jj < masks.Length; jj++)
                            masks[jj] = masks[jj].Trim().ToUpper();

                        // ONLY must be tested before ON because "ONLY" also starts with "ON".
                        if (masks[0].StartsWith("ONLY"))
                            value = 2;
                        else if (masks[0].StartsWith("ON"))
                            value = 1;
                        else if (masks[0].StartsWith("OFF"))
                            value = 0;
                        else
                            continue;

                        if (masks[1] == "ALL")
                        {
                            _default = value;
                        }
                        else if (masks[1].StartsWith("LAY"))
                        {
                            // A comma at position 0 does not split the list, so ",A" is stored as
                            // a single name.
                            if (masks[2].IndexOf(',') > 0)
                            {
                                string[] names = masks[2].Split(',');
                                for (int i = 0; i < names.Length; i++)
                                    SetValue(names[i], value);
                            }
                            else
                            {
                                SetValue(masks[2], value);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Returns the lines that SaveMaskFile writes: the default line first, then one line
            /// per name for ENT, or up to three grouped lines for LAY. SET and TAG produce only
            /// their default line.
            /// </summary>
            public string[] GetMask()
            {
                List<string> masks = new List<string>();

                if (_default == 2)
                    masks.Add("ONLY ALL " + _type);
                if (_default == 1)
                    masks.Add("ON ALL " + _type);
                if (_default == 0)
                    masks.Add("OFF ALL " + _type);

                string[] mask = null;
                if (_type == "LAY")
                {
                    // Slots are indexed by the values 0, 1 and 2. Every stored value falls in that
                    // range, because LoadMaskFile and SetMaskString store only 0, 1 or 2.
                    mask = new string[3];
                    mask[0] = null;
                    mask[1] = null;
                    mask[2] = null;
                }

                foreach (KeyValuePair<string, int> pair in _masks)
                {
                    if (_type == "ENT")
                    {
                        masks.Add((pair.Value == 2 ? "ONLY " : pair.Value == 1 ? "ON " : "OFF ") + pair.Key);
                    }
                    else if (_type == "LAY")
                    {
                        // The first name in a slot starts its list, and each later name is
                        // appended after a comma.
                        if (mask[pair.Value] == null)
                            mask[pair.Value] = "";
                        else
                            mask[pair.Value] += ",";
                        mask[pair.Value] += pair.Key;
                    }
                }

                if (_type == "LAY")
                {
                    // One layer line per value, in the order ONLY, ON, OFF. For example {A:1,
                    // B:0} saves "ON LAY A" and "OFF LAY B".
                    if (mask[2] != null)
                        masks.Add("ONLY LAY " + mask[2]);
                    if (mask[1] != null)
                        masks.Add("ON LAY " + mask[1]);
                    if (mask[0] != null)
                        masks.Add("OFF LAY " + mask[0]);
                }

                return masks.ToArray();
            }

            public void SetDefault(int iValue)
            {
                _default = iValue;
            }

            public int GetValue(string name)
            {
                // -2 marks a name with no value of its own. The default is not consulted, so "ON
                // ALL ENT" alone still makes this return -2 for every code.
                return _masks.ContainsKey(name) ? _masks[name] : -2;
            }

            public void SetValue(string sName, int iValue)
            {
                // A name given twice keeps its last value.
                _masks[sName] = iValue;
            }
        }
    }
}
