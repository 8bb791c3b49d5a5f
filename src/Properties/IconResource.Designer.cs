namespace bk.Properties
{
	/// <summary>
	/// 通知領域のアイコン (IconResource.resx) を取得する、厳密に型指定されたリソースクラス。
	/// </summary>
	internal class IconResource
	{
		private static System.Resources.ResourceManager resourceMan;

		internal static System.Resources.ResourceManager ResourceManager
		{
			get
			{
				if (resourceMan == null)
					resourceMan = new System.Resources.ResourceManager("bk.Properties.IconResource", typeof(IconResource).Assembly);
				return resourceMan;
			}
		}

		/// <summary>監視中</summary>
		internal static System.Drawing.Icon icon1
		{
			get { return (System.Drawing.Icon)ResourceManager.GetObject("icon1"); }
		}

		/// <summary>一時停止中</summary>
		internal static System.Drawing.Icon icon2
		{
			get { return (System.Drawing.Icon)ResourceManager.GetObject("icon2"); }
		}

		/// <summary>休止中</summary>
		internal static System.Drawing.Icon icon3
		{
			get { return (System.Drawing.Icon)ResourceManager.GetObject("icon3"); }
		}

		/// <summary>スキャン中</summary>
		internal static System.Drawing.Icon icon4
		{
			get { return (System.Drawing.Icon)ResourceManager.GetObject("icon4"); }
		}
	}
}
