/*
 * Describes the program's settings and keeps them in the current user's registry. Each Setting
 * reads its stored value by name when constructed and coerces it to a form that fits its
 * SettingTypes value, or falls back to the default; on a real change it writes the value back and
 * raises Changed. The static Settings class builds one ordered list of settings, groups and tabs
 * on first use in InitData, with a name dictionary beside it. GetSetting and SetSetting go through
 * that dictionary, and AllVisible walks the list to drop hidden groups and internal types.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Diagnostics;

namespace DraviLia.Settings
{
    #region "Setting Types"

    public class Setting
    {

        public event EventHandler Changed;

        private string m_name;
        private string m_desc;
        private string m_tooltip;
        private SettingTypes m_type;
        private object m_data;
        /// <summary>
        /// Scratch slot exposed as ValueCopy; the Value setter neither compares it nor writes it to
        /// the registry.
        /// </summary>
        private object m_dataCopy;
        /// <summary>
        /// Stays null unless one of the list-values constructors ran.
        /// </summary>
        private List<string> m_listValues;
        /// <summary>
        /// Only the custom-control constructor sets this; otherwise ControlType is null.
        /// </summary>
        private Type m_controlType;
        /// <summary>
        /// Min and max are only recorded and exposed; the Value setter does not clamp to them.
        /// </summary>
        private bool m_minmaxSet = false;
        private int m_minValue = 0;
        private int m_maxValue = 0;

        public override string ToString()
        {
            return m_desc;
        }

        /// <summary>
        /// The control type must both implement SettingControl and derive from Control; if either
        /// check fails, the constructor calls Debugger.Break and then throws before any field is
        /// set.
        /// </summary>
        public Setting(string name, string desc, SettingTypes type, byte[] defaultValue, Type control)
        {
            if (!typeof(SettingControl).IsAssignableFrom(control))
            {
                Debugger.Break();
                throw new Exception("Custom control needs to implement SettingControl");
            }

            if (!typeof(Control).IsAssignableFrom(control))
            {
                Debugger.Break();
                throw new Exception("Custom control needs to be a control");
            }

            Init(name, desc, null, type, defaultValue);
            InitControl(control);
        }

        public Setting(string name, string desc, SettingTypes type, object defaultValue)
        {
            Init(name, desc, null, type, defaultValue);
        }

        public Setting(string name, string desc, SettingTypes type, object defaultValue, params string[] listValues)
        {
            Init(name, desc, null, type, defaultValue);
            InitListValues(listValues);
        }

        public Setting(string name, string desc, SettingTypes type, object defaultValue, int minValue, int maxValue)
        {
            Init(name, desc, null, type, defaultValue);
            InitMinMax(minValue, maxValue);
        }

        public Setting(string name, string desc, string tooltip, SettingTypes type, object defaultValue)
        {
            Init(name, desc, tooltip, type, defaultValue);
        }

        public Setting(string name, string desc, string tooltip, SettingTypes type, object defaultValue, params string[] listValues)
        {
            Init(name, desc, tooltip, type, defaultValue);
            InitListValues(listValues);
        }

        public Setting(string name, string desc, string tooltip, SettingTypes type, object defaultValue, int minValue, int maxValue)
        {
            Init(name, desc, tooltip, type, defaultValue);
            InitMinMax(minValue, maxValue);
        }


        private void InitControl(Type control)
        {
            m_controlType = control;
        }

        private void InitListValues(string[] listValues)
        {
            m_listValues = new List<string>(listValues);
        }

        private void InitMinMax(int minValue, int maxValue)
        {
            m_minmaxSet = true;
            m_minValue = minValue;
            m_maxValue = maxValue;
        }

        /// <summary>
        /// Decodes the format ListToString writes: for each entry, one digit giving how many digits
        /// the length has, then the length, then that many characters. "13abc12hi" yields "abc" and
        /// "hi". A non-digit, or a string too short for the announced size or length, ends decoding
        /// and keeps the entries read so far.
        /// </summary>
        private List<string> StringToList(string value)
        {
            List<string> output = new List<string>();

            //Messy loop to prevent error
            while (value.Length > 0)
            {
                //Get the size of the desired string length
                string strSize = value.Substring(0, 1);
                value = value.Substring(1);
                int Size = 0;
                if (!int.TryParse(strSize, out Size))
                {
                    break;
                }
                if (value.Length < Size) { break; }

                //Get the length of the data string
                string strLen = value.Substring(0, Size);
                value = value.Substring(Size);
                int Len = 0;
                if (!int.TryParse(strLen, out Len))
                {
                    break;
                }
                if (value.Length < Len) { break; }

                //Remove from the string and move to the output
                output.Add(value.Substring(0, Len));
                value = value.Substring(Len);
            }

            return output;
        }

        /// <summary>
        /// Null entries are written as "10", a one-digit length of zero, so StringToList returns
        /// them as empty strings. A 12-character entry is written as "2", "12", then its text. A
        /// null or empty list gives an empty string.
        /// </summary>
        private string ListToString(List<string> value)
        {
            string output = "";
            if (value != null)
            {
                foreach (string listValue in value)
                {
                    if (listValue == null)
                    {
                        output += "10";
                    }
                    else
                    {
                        int len = listValue.Length;
                        string strLen = len.ToString();
                        output += strLen.Length.ToString();
                        output += strLen;
                        output += listValue;
                    }
                }
            }
            return output;
        }

        //Init Settings
        private void Init(string name, string desc, string tooltip, SettingTypes type, object defaultValue)
        {
            m_name = name;
            m_desc = desc;
            m_tooltip = tooltip;

            m_type = type;

            if (Settings.BaseKey == null)
            {
                m_data = null;
            }
            else
            {
                // A missing registry value gives null, which the default replaces below.
                m_data = Settings.BaseKey.GetValue(m_name);
            }

            // List settings are stored as one encoded string, so they are decoded before the type
            // checks.
            if (Type == SettingTypes.ListOfStrings)
            {
                if (m_data is string)
                {
                    m_data = StringToList((string)m_data);
                }
            }

            if (m_data == null) { m_data = defaultValue; }

            //Make sure the value is valid
            if (m_data != null)
            {
                // RegistryKey.SetValue stores an int as a DWORD but a bool as its text, so
                // booleans come back as "True" or "False" and are parsed here, while integers
                // normally come back as int already.
                switch (m_type)
                {
                    case SettingTypes.Boolean:
                    case SettingTypes.InternalBoolean:
                        //Should be a Boolean; try to convert
                        if (m_data is string)
                        {
                            bool outb = false;
                            // A failed parse leaves outb false.
                            bool.TryParse((string)m_data, out outb);
                            m_data = outb;
                        }
                        else if (!(m_data is bool))
                        {
                            //Went wrong; just return false value
                            m_data = false;
                        }
                        break;

                    case SettingTypes.CustomControl:
                        if (!(m_data is byte[]))
                        {
                            // Only byte arrays are kept for custom controls; anything else becomes
                            // null.
                            m_data = null;
                        }
                        break;

                    case SettingTypes.ListOfStrings:
                        if (!(m_data is List<string>))
                        {
                            m_data = new List<string>();
                        }
                        break;

                    case SettingTypes.Text:
                    case SettingTypes.Hexadecimal:
                    case SettingTypes.File:
                    case SettingTypes.Directory:
                    case SettingTypes.Combo:
                    case SettingTypes.RadioGroup:
                    case SettingTypes.Password:
                    case SettingTypes.InternalText:
                    case SettingTypes.ReadOnlyText:
                        // Text-like types keep only strings; any other stored value becomes null,
                        // which GetSetting later reports as an empty string or null depending on
                        // the type.
                        if (!(m_data is string))
                        {
                            m_data = null;
                        }
                        break;

                    case SettingTypes.Integer:
                    case SettingTypes.InternalInteger:
                        //Should be an Integer; try to convert
                        if (m_data is string)
                        {
                            int y = 0;
                            // A failed parse leaves y at 0, so "abc" becomes 0.
                            int.TryParse((string)m_data, out y);
                            m_data = y;
                        }
                        else if (!(m_data is int))
                        {
                            //Went wrong; just return false value
                            m_data = 0;
                        }
                        break;

                    default:
                        // Any SettingTypes value not listed above throws, so a new type must be
                        // added to this switch.
                        throw new Exception("Unknown data type");
                }
            }
            else
            {
                // With no stored value and no default, only a list setting gets a value, an empty
                // list; every other type stays null.
                switch (m_type)
                {
                    case SettingTypes.ListOfStrings:
                        if (!(m_data is List<string>))
                        {
                            m_data = new List<string>();
                        }
                        break;
                }
            }
        }

        public List<string> ListValues
        {
            get { return m_listValues; }
        }

        public bool MinMaxSet
        {
            get { return m_minmaxSet; }
        }

        public int MinValue
        {
            get { return m_minValue; }
        }

        public int MaxValue
        {
            get { return m_maxValue; }
        }

        public string Name
        {
            get { return m_name; }
        }

        public string Desc
        {
            get { return m_desc; }
        }

        public string ToolTip
        {
            get { return m_tooltip; }
        }

        public Type ControlType
        {
            get { return m_controlType; }
        }

        public SettingTypes Type
        {
            get { return m_type; }
        }

        public object ValueCopy
        {
            get { return m_dataCopy; }
            set { m_dataCopy = value; }
        }

        public object Value
        {
            get { return m_data; }
            set
            {
                //Check for differences
                bool dirty = false;

                //If one is null, and the other isn't, it's changed
                if ((m_data == null && value != null) || (m_data != null && value == null))
                {
                    dirty = true;
                }

                //If the data type has changed, it's definitely changed
                if (!dirty && m_data != null && value != null)
                {
                    //If they have the same type, use .Equals to double-check
                    if (m_data.GetType().Equals(value.GetType()))
                    {
                        // For lists this is reference equality, so assigning a different List
                        // instance always counts as a change, while editing the stored list in
                        // place and assigning it back does not.
                        if (!m_data.Equals(value))
                        {
                            dirty = true;
                        }
                    }
                    else
                    {
                        dirty = true;
                    }
                }

                //Only do something if values are different
                if (dirty)
                {
                    //If we have a registry base key, write to it
                    if (DraviLia.Settings.Settings.BaseKey != null)
                    {
                        //Special handling for custom controls (for storing non-text settings)
                        if (Type == SettingTypes.CustomControl)
                        {
                            // Custom-control values are written as given, so a byte array becomes
                            // a binary registry value.
                            Settings.BaseKey.SetValue(m_name, value);
                        }
                        else if (Type == SettingTypes.ListOfStrings && value is List<string>)
                        {
                            // Lists are saved in the encoded form that Init decodes with
                            // StringToList; a value that is not a List<string> falls through to
                            // the plain write below.
                            Settings.BaseKey.SetValue(m_name, ListToString((List<string>)value));
                        }
                        else
                        {
                            // The registry is written before memory is updated, so if SetValue
                            // throws, the old value stays and no Changed event is raised.
                            Settings.BaseKey.SetValue(m_name, value);
                        }
                    }

                    //Save the value to memory
                    m_data = value;

                    //Trigger the event
                    if (Changed != null) { Changed(this, new EventArgs()); }
                }
            }
        }

    }

    /// <summary>
    /// A marker in the settings list; its Hidden flag applies to the entries that follow it until
    /// the next group or tab.
    /// </summary>
    public class SettingGroup
    {

        private string m_groupName;
        private bool m_hidden;

        public SettingGroup(string groupName)
        {
            m_groupName = groupName;
            m_hidden = false;
        }

        public SettingGroup(bool hidden, string groupName)
        {
            m_groupName = groupName;
            m_hidden = hidden;
        }

        public SettingGroup(bool hidden)
        {
            // The hidden-only constructor gives an empty group name, which ToString then returns.
            m_groupName = "";
            m_hidden = hidden;
        }

        public override string ToString()
        {
            return m_groupName;
        }

        public string GroupName
        {
            get { return m_groupName; }
        }

        public bool Hidden
        {
            get { return m_hidden; }
        }
    }

    /// <summary>
    /// A marker in the settings list that starts a new tab and, in AllVisible, ends any hidden
    /// group.
    /// </summary>
    public class SettingTab
    {

        private string m_tabName;

        public SettingTab(string tabName)
        {
            m_tabName = tabName;
        }

        public override string ToString()
        {
            return m_tabName;
        }

        public string TabName
        {
            get { return m_tabName; }
        }
    }

    /// <summary>
    /// Relays a named event and its value to SettingEvent subscribers; with no subscribers
    /// TriggerEvent does nothing.
    /// </summary>
    public class SettingListener
    {
        public delegate void ListenerEventHandler(object sender, string eventName, object value);

        public event ListenerEventHandler SettingEvent;

        public void TriggerEvent(object sender, string eventName, object value)
        {
            if (SettingEvent != null)
            {
                SettingEvent(sender, eventName, value);
            }
        }
    }

    #endregion

    /// <summary>
    /// Owns the cached list and dictionary; the data accessors call InitData first, so the caches
    /// are built lazily on first use.
    /// </summary>
    internal static class Settings
    {

        #region "Data"

        //To retrieve a registry setting, call GetSettingString(...)

        public static string GetSettingString(string key)
        {
            object value = GetSetting(key);
            // A null or non-string value is returned as an empty string.
            if (value == null || !(value is string)) { value = ""; }
            return (string)value;
        }

        //Cache of setting objects so we don't hit the registry each time
        private static List<object> m_settings;
        /// <summary>
        /// Maps setting names to the same Setting objects held in m_settings; groups and tabs
        /// appear only in the list.
        /// </summary>
        private static Dictionary<string, Setting> m_keyedSettings;

        public static void ResetData()
        {
            // After this call, the next access rebuilds both caches, and each new Setting rereads
            // the registry.
            m_settings = null;
            m_keyedSettings = null;
        }

        public static Setting GetSettingInfo(string key)
        {
            InitData();
            // Unlike GetSetting, an unknown key here throws the dictionary's KeyNotFoundException.
            return m_keyedSettings[key];
        }

        public static object GetSetting(string key)
        {
            InitData();

            if (!m_keyedSettings.ContainsKey(key))
            {
                throw new Exception("Unknown setting key");
            }

            //Check for special types
            if (m_keyedSettings[key].Value == null)
            {
                // A null value is replaced by a per-type default: false, 0, an empty string or an
                // empty list; custom-control, file, directory, combo and radio-group settings
                // return null.
                switch (m_keyedSettings[key].Type)
                {
                    case SettingTypes.Boolean:
                    case SettingTypes.InternalBoolean:
                        return false;
                    case SettingTypes.Integer:
                    case SettingTypes.InternalInteger:
                        return 0;
                    case SettingTypes.Text:
                    case SettingTypes.Hexadecimal:
                    case SettingTypes.Password:
                    case SettingTypes.InternalText:
                    case SettingTypes.ReadOnlyText:
                        return "";
                    case SettingTypes.ListOfStrings:
                        return new List<string>();
                    default:
                        return null;
                }
            }
            else
            {
                switch (m_keyedSettings[key].Type)
                {
                    case SettingTypes.ListOfStrings:
                        // Lists are returned as copies, so callers can change them freely; to save
                        // a change they must pass a list back through SetSetting, which then
                        // counts as changed because it is a different instance.
                        return new List<string>(m_keyedSettings[key].Value as List<string> ?? new List<string>());
                    default:
                        return m_keyedSettings[key].Value;
                }
            }
        }

        public static void SetSetting(string key, object value)
        {
            InitData();

            if (!m_keyedSettings.ContainsKey(key)) { throw new Exception("Unknown setting key"); }
            // Goes through the Setting.Value setter, which writes the registry and raises Changed
            // only when the value differs.
            m_keyedSettings[key].Value = value;
        }

        public static List<object> All
        {
            get
            {
                InitData();
                // Returns the cached list itself, not a copy.
                return m_settings;
            }
        }

        public static List<object> AllVisible
        {
            get
            {
                InitData();

                List<object> output = new List<object> { };

                //Keep track of hidden groups
                bool Hidden = false;

                //Go through the list
                foreach (object o in m_settings)
                {
                    bool skip = false;

                    //Handle setting groups
                    if (o is SettingGroup)
                    {
                        // A group sets the hidden state for the items after it, and a hidden group
                        // entry is itself dropped as well.
                        Hidden = ((SettingGroup)o).Hidden;
                    }
                    else if (o is SettingTab)
                    {
                        // A tab always ends a hidden group and is itself always kept.
                        Hidden = false;
                    }
                    else if (o is Setting)
                    {
                        switch (((Setting)o).Type)
                        {
                            //Special handling for internal text/integer types: skip
                            case SettingTypes.InternalText:
                            case SettingTypes.InternalInteger:
                            case SettingTypes.InternalBoolean:
                                skip = true;
                                break;
                        }
                    }

                    if (!Hidden & !skip)
                    {
                        output.Add(o);
                    }
                }

                return output;
            }
        }

        private static void Add(object value)
        {
            m_settings.Add(value);
            if (value is Setting)
            {
                Setting s = (Setting)value;
                // A duplicate name makes Dictionary.Add throw ArgumentException after the object
                // has already been appended to m_settings.
                m_keyedSettings.Add(s.Name, s);
            }
        }

        #endregion

        #region "Special shortcuts"

        public static Microsoft.Win32.RegistryKey BaseKey
        {
            get
            {
                // Each access opens or creates the key under HKEY_CURRENT_USER and returns a new
                // RegistryKey object, so Init and the Value setter each get their own.
                return Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Torrerel\SpiroSaver");
            }

        }

        private static void InitData()
        {
            // Only the null check on m_settings decides whether to build; ResetData clears both
            // caches together.
            if (m_settings == null)
            {
                m_settings = new List<object>();
                m_keyedSettings = new Dictionary<string, Setting>();
                // Speed is an integer defaulting to 10 with a recorded range of 1 to 100, and
                // Wallpaper is a boolean defaulting to false. The order here is the order that All
                // and AllVisible return.
                Add(new Setting("Speed", "Movement speed (1-100)", SettingTypes.Integer, 10, 1, 100));
                Add(new Setting("Wallpaper", "Show wallpaper", SettingTypes.Boolean, false));
            }
        }

        public static int SettingSpeed
        {
            // The unboxing cast relies on Init having coerced the value to int and on later
            // SetSetting calls passing an int; a null value comes back as 0.
            get { return (int)GetSetting("Speed"); }
        }

        public static bool SettingWallpaper
        {
            // Unboxes to bool; Init parses the stored text into a bool, and a null value comes
            // back as false.
            get { return (bool)GetSetting("Wallpaper"); }
        }


        #endregion

    }



}
