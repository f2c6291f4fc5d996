using System.Collections.Generic;
using System.Diagnostics;

namespace ObdaRia.Model
{
    /// <summary>
    /// What a key does beyond its script. The parameter and its title, hint and button describe
    /// the editor's input; the config script is saved in the key's config file and the device
    /// script is what the keypad runs.
    /// </summary>
    public abstract class KeyAction
    {
        public const int type_access_website = 1;

        public string Name { get; set; }
        public int KeyActionType { get; set; }
        public string Parameter { get; set; } = "";
        public string ParameterTitle { get; set; }
        public string ParameterHint { get; set; }
        public bool ParameterShowButton { get; set; }
        public string ParameterButtonContent { get; set; }
        public bool ParameterShowCheckbox { get; set; }

        public List<string> ConfigScript { get; } = new List<string>();
        public List<string> DeviceScript { get; } = new List<string>();

        protected KeyAction(string name)
        {
            Name = name;
        }

        public void ClearScript()
        {
            ConfigScript.Clear();
        }

        public void InsertConfigScriptLine(string line)
        {
            ConfigScript.Add(line);
        }

        public void PrintConfigScript()
        {
            Trace.WriteLine("config script of " + Name + ":\n" + string.Join("\n", ConfigScript));
        }

        public void ClearDeviceScript()
        {
            DeviceScript.Clear();
        }

        public void InsertDeviceScriptLine(string line)
        {
            DeviceScript.Add(line);
        }

        public void PrintDeviceScript()
        {
            Trace.WriteLine("device script of " + Name + ":\n" + string.Join("\n", DeviceScript));
        }

        /// <summary>
        /// Fills ConfigScript; false when the parameter is not valid.
        /// </summary>
        public abstract bool ConstructConfigScript();

        /// <summary>
        /// Fills DeviceScript; false when the action has no device script of its own.
        /// </summary>
        public virtual bool ConstructDeviceScript()
        {
            return false;
        }

        /// <summary>
        /// Runs on the PC when the keypad reports a press of the key.
        /// </summary>
        public virtual void Run()
        {
        }
    }
}
