namespace ObdaRia.utilities
{
    /// <summary>
    /// The presets gallery: the *.txt configs in the folder the user has set, each with the .png of
    /// the same name beside it.
    /// </summary>
    public class PresetsCfgHelper : MyCfgHelper
    {
        public PresetsCfgHelper(string path) : base(path)
        {
        }
    }
}
