namespace DraviLia.Settings
{
    //A control for a setting of type CustomControl; its value is stored as bytes
    public interface SettingControl
    {
        void ListenerAnnounce(string name, SettingListener listener);
        int GetDesiredHeight(string name);
        void Deserialize(string name, byte[] value);
        byte[] Serialize(string name);
    }
}
