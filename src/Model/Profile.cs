using ObdaRia.Comunication;
using ObdaRia.Properties;
using System;

namespace ObdaRia.Model
{
    /// <summary>
    /// One of a device's profiles (ids from 1) with its keys (ids from 0).
    /// </summary>
    public class Profile
    {
        public int Id { get; }
        public string Name { get; }
        public KeyCfg[] Keys { get; }

        public Profile(Device dev, int id, int numOfKeys)
        {
            Id = id;
            Name = Resource.Profile + " " + id;
            Keys = new KeyCfg[numOfKeys];
            for (int i = 0; i < numOfKeys; i++)
            {
                Keys[i] = new KeyCfg(dev, id, i);
            }
        }

        /// <summary>
        /// Null for an id outside 0..numOfKeys-1.
        /// </summary>
        public KeyCfg? GetKey(int key_id)
        {
            if (key_id >= 0 && key_id < Keys.Length)
            {
                return Keys[key_id];
            }
            return null;
        }

        public void EachKeyDo(Action<KeyCfg> onEachKey)
        {
            foreach (var key in Keys)
            {
                onEachKey(key);
            }
        }
    }
}
