/*
 * Keeps game-wide settings as statics: the current play mode, which reloads every data manager
 * when it changes, and text speed, BGM and flash preferences stored through the PreviewLabs
 * PlayerPrefs that the alias below puts in place of Unity's.
 */
using PreviewLabs;
using UnityEngine;
using PlayerPrefs = PreviewLabs.PlayerPrefs;

public class SettingData
{
    public enum Mode
    {
        Story = 0,
        Challenge,
        Unknown,
    }

    public enum TextSpeed
    {
        High = 1,
        Fast = 3,
    }

    static private Mode mode;
    /// <summary>
    /// The field is assigned before the five loads run in this order (character, player, item,
    /// equip, quest), so any of them that read the mode get the new value.
    /// </summary>
    static public Mode PlayMode { get{return mode;} set{
            mode = value;

            CharacterData.GetInstance().Load();
            PlayerData.GetInstance().Load();
            ItemManager.GetInstance().Load();
            EquipManager.GetInstance().Load();
            QuestManager.GetInstance().Load();
        } }

    static public bool IsStoryMode
    {
        get { return mode == Mode.Story; }
    }

    const string KEY_TEXT_SPEED = "Setting.TextSpeed";
    const int DefaultTextSpeed = 2;

    static public int GetTextSpeed(){
        return PlayerPrefs.GetInt(KEY_TEXT_SPEED, DefaultTextSpeed);
    }

    static public void SetTextSpeed(int speed){
        // Only 1 to 3 are accepted; 0 or 4 is logged and ignored, and the stored speed stays as it
        // was.
        if( speed < 1 || 3 < speed ){
            Debug.LogError("SetTextSpeed: invalid speed = " + speed);
            return;
        }

        PlayerPrefs.SetInt(KEY_TEXT_SPEED, speed);
    }

    static public string GetKey(string key){
        // Prefixes a key with the mode's enum name, e.g. Mode.Story and "Gold" give "Story.Gold".
        return mode + "." + key;
    }

    const string KEY_ENABLE_BGM = "Setting.Bgm";
    const string KEY_ENABLE_FLASH = "Setting.Flash";

    static public bool IsEnableBGM(){
        // Both toggles read as true until a value has been stored.
        return PlayerPrefs.GetBool(KEY_ENABLE_BGM, true);
    }

    static public void SetEnableBGM(bool isEnable){
        PlayerPrefs.SetBool(KEY_ENABLE_BGM, isEnable);
    }

    static public bool IsEnableFlash(){
        return PlayerPrefs.GetBool(KEY_ENABLE_FLASH, true);
    }

    static public void SetEnableFlash(bool isEnable){
        PlayerPrefs.SetBool(KEY_ENABLE_FLASH, isEnable);
    }
}
