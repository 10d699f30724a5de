/*
 * A static table of town locations, each pairing a Place with a back destination, day, night and
 * midnight background names, a name string id and a menu of choices. Callers look up an entry with
 * GetTownData and then ask it for the background for the time of day and for the text, event and
 * target place of a choice by index. Each per-index accessor falls back to a neutral value (empty
 * text, Event.None, Place.Street) when the index is out of range. GetPlace turns a place name back
 * into its enum value through a lazily cached list of names.
 */
using UnityEngine;

public class TownData
{
    /// <summary>
    /// GetPlace casts a name's position in this list to the enum, so values must stay consecutive
    /// from 0; inserting a member shifts every later value.
    /// </summary>
    public enum Place
    {
        Street = 0,     //中央通り
        BackStreet,     //裏通り
        WeaponShop,     //武器屋
        Inn,            //宿屋
        MayorsHouse,    //村長の家
        Bar,            //バー
        TrainingGround, //練習場
        GeneralMerchant,    //雑貨屋
        RentHouse,      //長屋
        Dungeon,        //ダンジョン
        Mayoh,          //メイォ
    }

    /// <summary>
    /// One menu entry: the string id shown, the event it fires and the place it acts on, which for
    /// Move is the destination and for other events is mostly the place that holds the menu.
    /// </summary>
    public class ChoiceData{
        public Str textId = default(Str);     //選択肢の文字列
        public Event eventId;   //選択肢のイベントタイプ

        public Place place; 

        /// <summary>
        /// These extra parameters default to 0, and no entry in the table sets them.
        /// </summary>
        public int subId;

        public int subId2;

        public ChoiceData(Str textId, Event eventId, Place place, int subId = 0, int subId2 = 0){
            this.textId = textId;
            this.eventId = eventId;
            this.place = place;
            this.subId = subId;
            this.subId2 = subId2;
        }

        public string GetText(){
            return StringData.Get(this.textId);
        }
    }

    public enum Event
    {
        /// <summary>
        /// GetSelectEvent returns None for an out-of-range index, so it also serves as "no valid
        /// choice".
        /// </summary>
        None = 0,
        Move,   //移動
        Talk,   //話す
        WeaponBuy,  //武器を買う
        WeaponPowerUp,  //武器を強化
        WeaponSell, //武器を売る
        Sleep,      //就寝
        Rest,       //休憩
        FindPeople, //仲間を探す
        AskTown,    //街の情報を聞く
        AskQuest,   //クエストを引き受ける
        AskDungeon, //ダンジョンの情報を聞く
        Drink,      //酒を飲む
        FindQuest,  //クエストを探す
        Training,   //自主練する
        Tournament, //トーナメント
        ItemBuy,    //商品を買う
        ItemAlchemy,    //錬金術する
        ItemSell,   //商品を売る
    }

    public Str nameId = default(Str);  //名前のstringID
    //夜/昼でBGを切り替える
    public string bgName;       //通常背景
    public string bgNameNight;  //夜背景
    public string bgNameMidnight;  //深夜背景

    public Place place;         //場所

    public Place placeBack;     //「戻る」が選択された時の移動先

    /// <summary>
    /// The index given to GetSelectText, GetSelectEvent and GetSelectPlace picks from this array;
    /// every table entry holds four choices.
    /// </summary>
    public ChoiceData[] listChoice = null;   //選択肢

    /// <summary>
    /// Entries are found by scanning for a matching place field, not by enum index, so order
    /// matters only in that the first match wins and index 0 (Street) is the fallback. Dungeon has
    /// no entry, so GetTownData(Place.Dungeon) yields the Street entry. The RentHouse and Mayoh
    /// entries carry the general merchant's name string and choices.
    /// </summary>
    static public TownData[] table = {
        new TownData(
            TownData.Place.Street, 
            TownData.Place.BackStreet,
            "Town_Noon",
            "Town_Night",
            "Town_MidNight",
            Str.TOWN_PLACE_STREET,
            new TownData.ChoiceData[]{
                new TownData.ChoiceData(Str.TOWN_STREET_SELECT_1, TownData.Event.Move, Place.WeaponShop),
                new TownData.ChoiceData(Str.TOWN_STREET_SELECT_2, TownData.Event.Move, Place.Inn),
                new TownData.ChoiceData(Str.TOWN_STREET_SELECT_3, TownData.Event.Move, Place.MayorsHouse),
                new TownData.ChoiceData(Str.TOWN_STREET_SELECT_4, TownData.Event.Move, Place.BackStreet),
            }
        ),
        new TownData(
            TownData.Place.BackStreet,
            TownData.Place.Street,
            "BackStreet_Noon",
            "BackStreet_Night",
            "BackStreet_Night",
            Str.TOWN_PLACE_BACK_STREET,
            new TownData.ChoiceData[]{
                new TownData.ChoiceData(Str.TOWN_BACK_STREET_SELECT_1, TownData.Event.Move, Place.Bar),
                new TownData.ChoiceData(Str.TOWN_BACK_STREET_SELECT_2, TownData.Event.Move, Place.TrainingGround),
                new TownData.ChoiceData(Str.TOWN_BACK_STREET_SELECT_3, TownData.Event.Move, Place.GeneralMerchant),
                new TownData.ChoiceData(Str.TOWN_BACK_STREET_SELECT_4, TownData.Event.Move, Place.Street),
            }
        ),
        new TownData(
            TownData.Place.WeaponShop,
            TownData.Place.Street,
            "WeaponShop",
            "WeaponShop",
            "WeaponShop",
            Str.TOWN_PLACE_WEAPON_SHOP,
            new TownData.ChoiceData[]{
                new TownData.ChoiceData(Str.TOWN_WEAPON_SHOP_SELECT_1, TownData.Event.WeaponBuy, Place.WeaponShop),
                new TownData.ChoiceData(Str.TOWN_WEAPON_SHOP_SELECT_2, TownData.Event.WeaponPowerUp, Place.WeaponShop),
                new TownData.ChoiceData(Str.TOWN_WEAPON_SHOP_SELECT_3, TownData.Event.WeaponSell, Place.WeaponShop),
                new TownData.ChoiceData(Str.TOWN_WEAPON_SHOP_SELECT_4, TownData.Event.Talk, Place.WeaponShop),
            }
        ),
        new TownData(
            TownData.Place.Inn,
            TownData.Place.Street,
            "Inn",
            "Inn",
            "Inn",
            Str.TOWN_PLACE_INN,
            new TownData.ChoiceData[]{
                new TownData.ChoiceData(Str.TOWN_INN_SELECT_1, TownData.Event.Sleep, Place.Inn),
                new TownData.ChoiceData(Str.TOWN_INN_SELECT_2, TownData.Event.Rest, Place.Inn),
                new TownData.ChoiceData(Str.TOWN_INN_SELECT_3, TownData.Event.FindPeople, Place.Inn),
                new TownData.ChoiceData(Str.TOWN_INN_SELECT_4, TownData.Event.Talk, Place.Inn),
            }
        ),
        new TownData(
            TownData.Place.MayorsHouse,
            TownData.Place.Street,
            "Town_Noon",
            "Town_Night",
            "Town_MidNight",
            Str.TOWN_PLACE_MAYOR_HOUSE,
            new TownData.ChoiceData[]{
                new TownData.ChoiceData(Str.TOWN_MAYOR_HOUSE_SELECT_1, TownData.Event.AskTown, Place.MayorsHouse),
                new TownData.ChoiceData(Str.TOWN_MAYOR_HOUSE_SELECT_2, TownData.Event.AskQuest, Place.MayorsHouse),
                new TownData.ChoiceData(Str.TOWN_MAYOR_HOUSE_SELECT_3, TownData.Event.AskDungeon, Place.MayorsHouse),
                new TownData.ChoiceData(Str.TOWN_MAYOR_HOUSE_SELECT_4, TownData.Event.Talk, Place.MayorsHouse),
            }
        ),
        new TownData(
            TownData.Place.Bar,
            TownData.Place.BackStreet,
            "Bar",
            "Bar",
            "Bar",
            Str.TOWN_PLACE_BAR,
            new TownData.ChoiceData[]{
                new TownData.ChoiceData(Str.TOWN_BAR_SELECT_1, TownData.Event.Drink, Place.Bar),
                new TownData.ChoiceData(Str.TOWN_BAR_SELECT_2, TownData.Event.FindQuest, Place.Bar),
                new TownData.ChoiceData(Str.TOWN_BAR_SELECT_3, TownData.Event.FindPeople, Place.Bar),
                new TownData.ChoiceData(Str.TOWN_BAR_SELECT_4, TownData.Event.Talk, Place.Bar),
            }
        ),
        new TownData(
            TownData.Place.TrainingGround,
            TownData.Place.BackStreet,
            "TrainingGround_Noon",
            "TrainingGround_Night",
            "TrainingGround_Night",
            Str.TOWN_PLACE_TRAINING,
            new TownData.ChoiceData[]{
                new TownData.ChoiceData(Str.TOWN_TRAINING_SELECT_1, TownData.Event.Training, Place.TrainingGround),
                new TownData.ChoiceData(Str.TOWN_TRAINING_SELECT_2, TownData.Event.Tournament, Place.TrainingGround),
                new TownData.ChoiceData(Str.TOWN_TRAINING_SELECT_3, TownData.Event.FindPeople, Place.TrainingGround),
                new TownData.ChoiceData(Str.TOWN_TRAINING_SELECT_4, TownData.Event.Talk, Place.TrainingGround),
            }
        ),
        new TownData(
            TownData.Place.GeneralMerchant,
            TownData.Place.BackStreet,
            "AlchemyShop_Noon",
            "AlchemyShop_Night",
            "AlchemyShop_Night",
            Str.TOWN_PLACE_GENERAL_MERCHANT,
            new TownData.ChoiceData[]{
                new TownData.ChoiceData(Str.TOWN_GENERAL_SHOP_SELECT_1, TownData.Event.ItemBuy, Place.GeneralMerchant),
                new TownData.ChoiceData(Str.TOWN_GENERAL_SHOP_SELECT_2, TownData.Event.ItemAlchemy, Place.GeneralMerchant),
                new TownData.ChoiceData(Str.TOWN_GENERAL_SHOP_SELECT_3, TownData.Event.ItemSell, Place.GeneralMerchant),
                new TownData.ChoiceData(Str.TOWN_GENERAL_SHOP_SELECT_4, TownData.Event.Talk, Place.GeneralMerchant),
            }
        ),
        new TownData(
            TownData.Place.RentHouse,
            TownData.Place.BackStreet,
            "RentHouse",
            "RentHouse",
            "RentHouse",
            Str.TOWN_PLACE_GENERAL_MERCHANT,
            new TownData.ChoiceData[]{
                new TownData.ChoiceData(Str.TOWN_GENERAL_SHOP_SELECT_1, TownData.Event.ItemBuy, Place.GeneralMerchant),
                new TownData.ChoiceData(Str.TOWN_GENERAL_SHOP_SELECT_2, TownData.Event.ItemAlchemy, Place.GeneralMerchant),
                new TownData.ChoiceData(Str.TOWN_GENERAL_SHOP_SELECT_3, TownData.Event.ItemSell, Place.GeneralMerchant),
                new TownData.ChoiceData(Str.TOWN_GENERAL_SHOP_SELECT_4, TownData.Event.Talk, Place.GeneralMerchant),
            }
        ),
        new TownData(
            TownData.Place.Mayoh,
            TownData.Place.BackStreet,
            "BackStreet_Noon",
            "BackStreet_Night",
            "BackStreet_Night",
            Str.TOWN_PLACE_GENERAL_MERCHANT,
            new TownData.ChoiceData[]{
                new TownData.ChoiceData(Str.TOWN_GENERAL_SHOP_SELECT_1, TownData.Event.ItemBuy, Place.GeneralMerchant),
                new TownData.ChoiceData(Str.TOWN_GENERAL_SHOP_SELECT_2, TownData.Event.ItemAlchemy, Place.GeneralMerchant),
                new TownData.ChoiceData(Str.TOWN_GENERAL_SHOP_SELECT_3, TownData.Event.ItemSell, Place.GeneralMerchant),
                new TownData.ChoiceData(Str.TOWN_GENERAL_SHOP_SELECT_4, TownData.Event.Talk, Place.GeneralMerchant),
            }
        ),
    };   //定義

    public TownData(TownData.Place place, TownData.Place placeBack, string bgName, string bgNameNight, string bgNameMidnight,
            Str nameId, ChoiceData[] listChoice)
    {
        this.nameId = nameId;
        this.bgName = bgName;
        this.bgNameNight = bgNameNight;
        this.bgNameMidnight = bgNameMidnight;
        this.place = place;
        this.placeBack = placeBack;
        // The array is stored by reference, so the entry shares the caller's ChoiceData objects.
        this.listChoice = listChoice;
    }

    public string GetImageName(bool isNight, bool isMidNight)
    {
        // Midnight is tested before night, so passing both flags as true gives bgNameMidnight; for
        // Street that is "Town_MidNight". With both false, the day image is returned.
        if( isMidNight ) return bgNameMidnight;
        else if( isNight ) return bgNameNight;
        return bgName;
    }

    static public TownData GetTownData(Place place){
        // A linear scan over the ten entries; when nothing matches, table[0], the Street entry, is
        // returned instead of null.
        foreach( var data in TownData.table ){
            if( place == data.place ) return data;
        }

        return TownData.table[0];
    }

    public string GetPlaceName(){
        return StringData.Get(nameId);
    }

    bool IsEnableSelectIndex(int index){
        // Valid indices run from 0 to Length-1; with four choices, 0 through 3 pass while -1 and 4
        // fail.
        return 0 <= index && index < listChoice.Length;
    }

    ChoiceData GetChoice(int index){
        if( IsEnableSelectIndex(index) ){
            return listChoice[index];
        }
        // The three public getters below each turn this null into their own default.
        return null;
    }

    public string GetSelectText(int index){
        var data = GetChoice(index);
        if( data != null ) return data.GetText();

        // An out-of-range index gives an empty string rather than an error.
        return "";
    }

    public TownData.Event GetSelectEvent(int index){
        var data = GetChoice(index);
        if( data != null ) return data.eventId;

        return TownData.Event.None;
    }

    public TownData.Place GetSelectPlace(int index){
        var data = GetChoice(index);
        if( data != null ) return data.place;

        // Street is the same fallback place that GetTownData and GetPlace use.
        return TownData.Place.Street;        
    }

    /// <summary>
    /// Filled on the first GetPlace call and reused after that.
    /// </summary>
    static string[] listPlaceName = null;
    static public TownData.Place GetPlace(string name){
        if( TownData.listPlaceName == null ) TownData.listPlaceName = System.Enum.GetNames(typeof(TownData.Place));

        // i advances in step with the names, which Enum.GetNames returns in ascending value order,
        // so a name's position equals its value: "Inn" is found at i = 3 and returned as
        // Place.Inn.
        int i=0;
        foreach( var n in TownData.listPlaceName ){
            // The comparison is exact and case-sensitive, so "inn" does not match.
            if( n == name ) return (TownData.Place)i;
            ++i;
        }

        // An unknown name is logged and then mapped to Street, so the caller still gets a usable
        // place.
        Debug.LogError("GetPlace: unknown place name = " + name);

        return TownData.Place.Street;
    }
}
