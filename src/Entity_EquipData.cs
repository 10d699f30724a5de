/*
 * Holds the equipment table as a Unity asset: named sheets of Param rows, each row one piece of
 * gear with its stats, special effect, recipe materials and text in two languages. Name, Material
 * and Desc pick the Japanese or English field through StringData.IsLangJp each time they are read,
 * so no text is cached. The integer columns EquipType, SpecialFunc, Attr and TypeHand are read
 * through the nested enums, and every category check (IsWeapon, IsArmor, IsShieldSlotItem and the
 * rest) is built on GetEquipType. TypeName and SpecialFuncName find their labels by using the raw
 * column value as an index into static Str arrays, so those arrays must stay in the same order as
 * their enums.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

//Entity_Equip_Dataクラス
public class Entity_EquipData : ScriptableObject {
	/// <summary>
	/// Top-level container serialized into the asset; each Sheet pairs a sheet name with its list
	/// of rows.
	/// </summary>
	public List<Sheet> sheets = new List<Sheet>();

	[Serializable]
	public class Sheet {
		public string         name = string.Empty;
		public List<Param> list = new List<Param>();
	}

	[Serializable]
	public class Param {
		public int Id;
		public string Image;
		public string NameJp;
		public string NameEn;
		public int Rare;                //レア度
		/// <summary>
		/// Raw index into Type; read it through GetEquipType or TypeName, which log an error when
		/// it lies outside 0..23.
		/// </summary>
		public int EquipType;           //装備種類
		/// <summary>
		/// Decides which slot a weapon fills: Main or TwoHand count for the weapon slot and Sub for
		/// the shield slot, as IsWeaponSlotItem and IsShieldSlotItem show.
		/// </summary>
		public HandType TypeHand;

		public int	Attr;               //属性
		public float	Blow;               //打 攻撃力(打)
		public float	Slash;              //斬 攻撃力(斬)
		public float	Stab;               //突 攻撃力(突)
		public float	Atk;                //ATK  攻撃力
		public float	Mag;                //攻撃力(魔)
		public float	DefPhy;             //物理防御
		public float	DefMag;             //魔法防御
		public float	EvaPhy;             //物理回避
		public int HitRate;            //命中率
		public float Weight;              //重さ
		public int Price;               //値段
		/// <summary>
		/// Raw index into SpecialFumcType; SpecialFuncParam holds the amount that SpecialFuncName
		/// shows, a percent for the resist kinds and a flat bonus for the Plus kinds.
		/// </summary>
		public int SpecialFunc;		//特殊効果
        public float SpecialFuncParam;

        public string MaterialJp;
        public string MaterialEn;
        public string DescJp;
        public string DescEn;
        public int CraftPlaceId;         //製作場所
        public int     Material1;     //生成素材１
        public int     Material2;     //生成素材２
        public int     Material3;     //生成素材３
        public int     Material4;  // 生成素材４

        /// <summary>
        /// Chosen on every read, so a change of language shows up without reloading the asset;
        /// Material and Desc work the same way.
        /// </summary>
        public string Name{
            get{
                return StringData.IsLangJp() ? NameJp : NameEn;
            }
        }

        public string Material{
            get{
                return StringData.IsLangJp() ? MaterialJp : MaterialEn;
            }
        }

        public string Desc{
            get{
                return StringData.IsLangJp() ? DescJp : DescEn;
            }
        }

		/// <summary>
		/// Values and order must match listTypeNameStr, which is indexed by the same integer; Max
		/// only serves as the upper bound in the range checks.
		/// </summary>
		public enum Type{
			Accessory = 0,  //アクセサリー
			Hummer,                     //ハンマー
			Axe,                        //斧
			Spear,                      //槍
			Dagger,                     //短剣
			Sword,                      //剣
			Knuckle,                    //ナックル
			Bow,                        //弓
			Wand,                       //杖
			Shield,                     // 盾
			Helm,                       //兜
			Armor,                      //鎧
			Gloves,                     //手袋
			Shoes,                      //靴
			Mantle,                     //マント
			ThunderRod1,				//神初期杖
			IceRod1,					//神初期杖
			FireRod1,					//神初期杖
			ThunderRod2,				//神中期杖
			IceRod2,					//神中期杖
			FireRod2,					//神中期杖
			ThunderRod3,				//神最終杖
			IceRod3,					//神最終杖
			FireRod3,					//神最終杖
			Max
		};
        /// <summary>
        /// An out-of-range value is logged but still cast and returned, so callers get an unnamed
        /// Type rather than an exception, and the category checks then match none of their cases.
        /// </summary>
        public Type GetEquipType(){
            if(EquipType < 0 ||EquipType >= (int)Type.Max ){
                Debug.LogErrorFormat("{0} 's EquipType is invalidate! {1}",Name, EquipType);
            }
            return (Type)EquipType;
        }

        /// <summary>
        /// Entry i is the label for Type value i; the trailing DUMMY_TEXT sits at index Max and is
        /// not reached, because TypeName rejects EquipType &gt;= Max before indexing.
        /// </summary>
        static Str[] listTypeNameStr = new Str[]{
            Str.EWC_WEAPON_TYPE_ACCESSORY, //アクセサリー= 0,   
            Str.EWC_WEAPON_TYPE_HUMMER,                     //ハンマー
            Str.EWC_WEAPON_TYPE_AXE,                        //斧
            Str.EWC_WEAPON_TYPE_SPEAR,                      //槍
            Str.EWC_WEAPON_TYPE_DAGGER,                     //短剣
            Str.EWC_WEAPON_TYPE_SWORD,                      //剣
            Str.EWC_WEAPON_TYPE_KNUCKLE,                    //ナックル
            Str.EWC_WEAPON_TYPE_BOW,                        //弓
            Str.EWC_WEAPON_TYPE_WAND,                       //杖
            Str.EWC_WEAPON_TYPE_SHIELD,                     // 盾
            Str.EWC_WEAPON_TYPE_HELM,                       //兜
            Str.EWC_WEAPON_TYPE_ARMOR,                      //鎧
            Str.EWC_WEAPON_TYPE_GLOVES,                     //手袋
            Str.EWC_WEAPON_TYPE_SHOES,                      //靴
            Str.EWC_WEAPON_TYPE_MANTLE,                     //マント
            Str.EWC_WEAPON_TYPE_WAND_THUNDER1,					//神初期杖
            Str.EWC_WEAPON_TYPE_WAND_ICE1,						//神初期杖
            Str.EWC_WEAPON_TYPE_WAND_FIRE1,			            //神初期杖
            Str.EWC_WEAPON_TYPE_WAND_THUNDER2,				//神中期杖
            Str.EWC_WEAPON_TYPE_WAND_ICE2,					//神中期杖
            Str.EWC_WEAPON_TYPE_WAND_FIRE2,					//神中期杖
            Str.EWC_WEAPON_TYPE_WAND_THUNDER3,				//神最終杖
            Str.EWC_WEAPON_TYPE_WAND_ICE3,					//神最終杖
            Str.EWC_WEAPON_TYPE_WAND_FIRE3,					//神最終杖
            Str.DUMMY_TEXT					
        };
        /// <summary>
        /// Falls back to the DUMMY_TEXT label when EquipType is out of range, so the array is only
        /// indexed within 0..Max-1.
        /// </summary>
        public string TypeName{
            get{
                var str = Str.DUMMY_TEXT;
                if(EquipType < 0 ||EquipType >= (int)Type.Max ){
                    Debug.LogErrorFormat("{0} 's EquipType is invalidate!",Name);
                }else{
                    str = listTypeNameStr[EquipType];
                }
                return StringData.Get(str);
            }
        }

        /// <summary>
        /// Looks up the label in listSpecialNameStr, then appends the amount by kind: ResistPoison
        /// with SpecialFuncParam 30.7 gives the label plus " 30%", and PlusStr with 5 gives the
        /// label plus "+5". The cast to int truncates, and None or an out-of-range value gets no
        /// suffix.
        /// </summary>
        public string SpecialFuncName{
            get{
                var str = Str.DUMMY_TEXT;
                if(SpecialFunc < 0 ||SpecialFunc >= (int)SpecialFumcType.Max ){
                    Debug.LogErrorFormat("{0} 's SpecialFunc is invalidate!",Name);
                }else{
                    str = listSpecialNameStr[SpecialFunc];
                }
                var text = StringData.Get(str);

                switch (SpecialEffect) {
                    case SpecialFumcType.ResistPoison:
                    case SpecialFumcType.ResistParalysis:
                    case SpecialFumcType.ResistBleed:
                    case SpecialFumcType.ResistStone:
                    case SpecialFumcType.ResistCurse:
                    case SpecialFumcType.ResistAll:
                        text += string.Format(" {0}%", (int)SpecialFuncParam);
                        break;

                    case SpecialFumcType.PlusVit:
                    case SpecialFumcType.PlusStr:
                    case SpecialFumcType.PlusAgi:
                    case SpecialFumcType.PlusDex:
                    case SpecialFumcType.PlusInt:
                    case SpecialFumcType.PlusMen:
                        text += string.Format("+{0}", (int)SpecialFuncParam);
                        break;
                }

                return text;
            }
        }

        /// <summary>
        /// Entry i is the label for SpecialFumcType value i, so a new enum member needs its Str
        /// inserted here at the same position.
        /// </summary>
        static Str[] listSpecialNameStr = new Str[]{
            Str.EWC_EQUIP_SKILL_NONE,               //なし = 0			         
            Str.EWC_EQUIP_SKILL_RESIST_POISON,      //毒防止			         
            Str.EWC_EQUIP_SKILL_RESIST_PARALYSIS,   //麻痺防止			         
            Str.EWC_EQUIP_SKILL_RESIST_BLEED,       //出血防止			         
            Str.EWC_EQUIP_SKILL_RESIST_STONE,       //石化防止			         
            Str.EWC_EQUIP_SKILL_RESIST_CURSE,       //呪い防止			         
            Str.EWC_EQUIP_SKILL_RESIST_ALL,         //状態異常防止			         
            Str.PS_LBL_VIT,     //体力+x				         
            Str.PS_LBL_AGI,     //素早さ+x				         
            Str.PS_LBL_STR,     //力+x				         
            Str.PS_LBL_DEX,     //技+x				         
            Str.PS_LBL_INT,     //知力+x				         
            Str.PS_LBL_CHA,     //魅力+x				         
            Str.DUMMY_TEXT				
        };

        /// <summary>
        /// Integer division rounds down: a Price of 99 sells for 19, and any price below 5 sells
        /// for 0.
        /// </summary>
        public int SellPrice{
            get{
                return Price / 5;
            }
        }

        /// <summary>
        /// Physical weapons are the seven melee and bow types; Wand and the elemental rods count as
        /// magical, and Shield counts as neither.
        /// </summary>
        public bool IsPhysicalWeapon(){
            var result = false;
            var type = GetEquipType();
            if( type == Type.Hummer ||
            		type == Type.Axe ||
            		type == Type.Spear ||
            		type == Type.Dagger ||
            		type == Type.Sword ||
					type == Type.Knuckle ||
            		type == Type.Bow
            		){
                result = true;
            }
            return result;
        }
        public bool IsArmor(){
            var result = false;
            var type = GetEquipType();
	    	if (type == Type.Helm   ||
				type == Type.Armor  ||
				type == Type.Gloves ||
				type == Type.Shoes  ||
				type == Type.Mantle 
            ){
				result = true;
			}
            return result;
        }
	    /// <summary>
	    /// Wand plus all nine elemental rods, three elements in each of three tiers.
	    /// </summary>
	    public bool IsMagicalWeapon(){
            var result = false;
            var type = GetEquipType();
			if( type == Type.Wand 
				|| (type == Type.ThunderRod1 || type == Type.IceRod1 || type == Type.FireRod1)
				|| (type == Type.ThunderRod2 || type == Type.IceRod2 || type == Type.FireRod2)
				|| (type == Type.ThunderRod3 || type == Type.IceRod3 || type == Type.FireRod3)
					){
				result = true;
			}
            return result;
		}

        public bool IsShield(){
            var result = false;
            var type = GetEquipType();
			if(type == Type.Shield ){
				result = true;
			}
            return result;
        }
			
	    public bool IsAccessory(){
            var result = false;
            var type = GetEquipType();
			if(type == Type.Accessory ){
				result = true;
			}
            return result;
		}
	    public bool IsArmorOrAccessory(){
            return IsArmor() || IsAccessory();
	    }

	    public bool IsWeapon(){
            return (IsPhysicalWeapon() || IsMagicalWeapon());
		}

	    /// <summary>
	    /// True only for weapons held Main or TwoHand; a weapon marked Sub belongs to the shield
	    /// slot instead.
	    /// </summary>
	    public bool IsWeaponSlotItem(){
            return IsWeapon() && (isMainWeapon() || isTwoHandWeapon());
		}
	    /// <summary>
	    /// A shield qualifies whatever its TypeHand, as does any weapon marked Sub; since TypeHand
	    /// holds one value, no weapon passes both this and IsWeaponSlotItem.
	    /// </summary>
	    public bool IsShieldSlotItem(){
            return IsShield()|| (IsWeapon() && isSubWeapon());
		}

		/// <summary>
		/// Order must match listSpecialNameStr; the IsResist checks treat ResistAll as covering
		/// every single resistance.
		/// </summary>
		public enum SpecialFumcType{
			None = 0,           //なし
			ResistPoison,       //毒防止
			ResistParalysis,    //麻痺防止
			ResistBleed,        //出血防止
			ResistStone,        //石化防止
			ResistCurse,        //呪い防止
			ResistAll,          //状態異常防止
			PlusVit,            //体力+x
			PlusAgi,            //素早さ+x
			PlusStr,            //力+x
			PlusDex,            //技+x
			PlusInt,            //知力+x
			PlusMen,            //魅力+x
			Max
		};

		public SpecialFumcType  SpecialEffect{
			get{ return (SpecialFumcType)SpecialFunc; }
		}

		/// <summary>
		/// Each check also answers true for ResistAll, because a row carries only one special
		/// effect.
		/// </summary>
		public bool     IsResistPoison()   { return SpecialEffect == SpecialFumcType.ResistPoison   || SpecialEffect == SpecialFumcType.ResistAll; }
		public bool     IsResistParalysis(){ return SpecialEffect == SpecialFumcType.ResistParalysis|| SpecialEffect == SpecialFumcType.ResistAll; }
		public bool     IsResistBleed()    { return SpecialEffect == SpecialFumcType.ResistBleed    || SpecialEffect == SpecialFumcType.ResistAll; }
		public bool     IsResistStone()    { return SpecialEffect == SpecialFumcType.ResistStone    || SpecialEffect == SpecialFumcType.ResistAll; }
		public bool     IsResistCurse()    { return SpecialEffect == SpecialFumcType.ResistCurse    || SpecialEffect == SpecialFumcType.ResistAll; }

		public enum AttributeType{
			None,       //なし			0
			Light,	    //光		    1
			Dark,	    //闇			2
			Fire,	    //火属性		3
			Ice,	    //氷影		4
			Dragon,	    //竜			5
			Max,
		};

		public AttributeType  Attribute{
			get{ return (AttributeType)Attr; }
		}

		/// <summary>
		/// Maps the gear's own attribute to the attribute its attacks carry: Ice gives Fire and
		/// Fire gives Ice, Dragon and Light carry over unchanged, and Dark or None give None.
		/// </summary>
		public AttributeType  AttackAttribute{
			get {
				var attackAttribute = AttributeType.None;

				switch(Attribute){
				case AttributeType.Ice:
					  attackAttribute = AttributeType.Fire;
					break;
				case AttributeType.Fire:
					  attackAttribute = AttributeType.Ice;
					break;
				case AttributeType.Dragon:
					  attackAttribute = AttributeType.Dragon;
					break;
				case AttributeType.Light:
					  attackAttribute = AttributeType.Light;
					break;
				}
				
				return attackAttribute; 
			}
		}

		/// <summary>
		/// Converts member by member instead of casting, because the two enums number their members
		/// differently, Fire being 3 here but 2 in Entity_MonsterData.Param.AttrType; unlike
		/// AttackAttribute, nothing is swapped and Dark maps to Dark.
		/// </summary>
		public Entity_MonsterData.Param.AttrType GetValidateMonsterType(){
			switch(Attribute){
			case AttributeType.Fire:
				return Entity_MonsterData.Param.AttrType.Fire;
			case AttributeType.Ice:
				return Entity_MonsterData.Param.AttrType.Ice;
			case AttributeType.Light:
				return Entity_MonsterData.Param.AttrType.Light;
			case AttributeType.Dark:
				return Entity_MonsterData.Param.AttrType.Dark;
			case AttributeType.Dragon:
				return Entity_MonsterData.Param.AttrType.Dragon;
			}

			return Entity_MonsterData.Param.AttrType.None;
		}

		/// <summary>
		/// Only adds the folder prefix; the Image column supplies the rest of the path.
		/// </summary>
		public string ImagePath{
			get {return "Images/Equip/"+Image; }
		}

	    /// <summary>
	    /// Any nonzero value counts, negative values included.
	    /// </summary>
	    public bool  IsBlow{ get{ return Blow  != 0.0f; } }
	    public bool  IsSlash{ get{ return Slash != 0.0f; } }
	    public bool  IsStab{ get{ return Stab  != 0.0f; } }

		// 素材IDから素材の文字列を取得する  id == 0 は表示しない
        public string GetRecipeString(){
            return GetRecipeString(Material1,Material2,Material3,Material4);
        }

        /// <summary>
        /// Leaves out every id that is zero or negative, so an empty material slot can hold 0 or
        /// -1, then passes the remaining ids on to be sorted and formatted.
        /// </summary>
        public static string GetRecipeString(int mat1 ,int mat2,int mat3,int mat4){
			var list =new List<int>();
			if(mat1 > 0){
				list.Add(mat1);
			}
			if(mat2 > 0){
                list.Add(mat2);
			}
			if(mat3 > 0){
                list.Add(mat3);
			}
            if( mat4 > 0 ){
                list.Add(mat4);
            }

            return GetRecipeString( list );

		}
		/// <summary>
		/// Sorts the caller's list in place, so the same materials in any order give the same
		/// string: ids 9, 2, 5 become 2, 5, 9 before Lib.GetStringByIntList formats them.
		/// </summary>
		public static string GetRecipeString( List<int> list ){
			list.Sort();
			return Lib.GetStringByIntList(list);
		}

		/// <summary>
		/// Each hand check also requires IsWeapon, so a shield or armor row answers false here
		/// whatever its TypeHand holds.
		/// </summary>
		public bool isMainWeapon(){ return IsWeapon() && TypeHand == HandType.Main; }
		public bool isTwoHandWeapon(){ return IsWeapon() && TypeHand == HandType.TwoHand; }
		public bool isSubWeapon(){ return IsWeapon() && TypeHand == HandType.Sub; }
		/// <summary>
		/// Any TypeHand other than TwoHand or Sub, an unnamed value included, shows the Main label.
		/// </summary>
		public string HandTypeName{ get{
			Str str = Str.EWC_LABEL_MAIN;  // メイン
				HandType ht = TypeHand;
			if(ht == HandType.TwoHand){
				str = Str.EWC_LABEL_TWOHAND;  // 両手持ち
			}else if(ht == HandType.Sub){
				str = Str.EWC_LABEL_SUB;  // サブ
			}
			return StringData.Get(str);
			}
		}
		/// <summary>
		/// Main is 0, so a TypeHand of zero reads as a one-handed main weapon.
		/// </summary>
		public enum HandType{
			Main = 0,    // メイン
			TwoHand,   // 両手持ち
			Sub,     // サブ
		}

	};
};
