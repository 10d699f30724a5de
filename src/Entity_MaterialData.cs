/*
 * Holds the crafting material table as a Unity asset, each row giving an id, a price, an image
 * file name and paired Japanese and English text.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

//Entity_Material_Dataクラス
public class Entity_MaterialData : ScriptableObject{
	public List<Sheet> sheets = new List<Sheet>();

	[Serializable]
	public class Sheet
	{
		public string			name = string.Empty;
		public List<Param>	list = new List<Param>();
	}

    [Serializable]
	public class Param
	{
		public int				Id;             //  素材ID
		public string			ImagePath;      //  画像のパス
        public string NameJp;                   // 素材名
        public string NameEn;                   // 素材名
		public int				Price;          //  価格
        public string DescJp;              // 説明
        public string DescEn;              // 説明
        /// <summary>
        /// Chosen on every read through StringData.IsLangJp, so Name and Desc follow the current
        /// language setting.
        /// </summary>
        public string Name{
            get{
                return StringData.IsLangJp() ? NameJp : NameEn;
            }
        }

        public string Desc{
            get{
                return StringData.IsLangJp() ? DescJp : DescEn;
            }
        }

		/// <summary>
		/// Adds the folder prefix to the ImagePath column, which holds only the file part of the
		/// path.
		/// </summary>
		public string Path{
			get {return "Images/Material/"+ImagePath; }
		}

	};

};
