using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace ObdaRia.utilities
{
    /// <summary>
    /// The keyword of each profile of one keypad: when the caption of the active window contains a
    /// profile's keyword, that profile is made active. Kept as JSON in the working directory, in a
    /// file named after the device id.
    /// </summary>
    public class DynamicProfileConfigs
    {
        public class ProfileKeyword
        {
            public int ProfileId { get; set; }
            public string ProfileName { get; set; }
            public string Keyword { get; set; }
        }

        private readonly string _fileName;
        private List<ProfileKeyword> _keywords = new List<ProfileKeyword>();

        public DynamicProfileConfigs(string devId)
        {
            _fileName = "DynamicProfile_" + devId + ".json";
            if (File.Exists(_fileName))
            {
                _keywords = JsonSerializer.Deserialize<List<ProfileKeyword>>(File.ReadAllText(_fileName)) ?? _keywords;
            }
        }

        /// <summary>
        /// Sets the profile's keyword; an empty one removes it, since every caption contains "".
        /// </summary>
        public void Update(int profileId, string profileName, string keyword)
        {
            _keywords.RemoveAll(k => k.ProfileId == profileId);
            if (!string.IsNullOrEmpty(keyword))
            {
                _keywords.Add(new ProfileKeyword { ProfileId = profileId, ProfileName = profileName, Keyword = keyword });
            }
        }

        /// <summary>
        /// The keyword of the profile, or null when it has none.
        /// </summary>
        public string? GetAppNameByProfileId(int profileId)
        {
            return _keywords.FirstOrDefault(k => k.ProfileId == profileId)?.Keyword;
        }

        /// <summary>
        /// The profile whose keyword the window caption contains, or null when none does.
        /// </summary>
        public int? GetProfileIdByCaption(string caption)
        {
            return _keywords.FirstOrDefault(k => caption.Contains(k.Keyword))?.ProfileId;
        }

        public void Save()
        {
            File.WriteAllText(_fileName, JsonSerializer.Serialize(_keywords));
        }
    }
}
