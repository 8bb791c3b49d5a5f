// 作者のライブラリ Toolkit の代役 (stubs/)。本物は入手できないため、呼び出し側から書き起こしたもの。
using System;
using System.Collections.Generic;

namespace Toolkit
{
	/// <summary>
	/// 汎用の補助関数。
	/// </summary>
	public static class Utility
	{
		/// <summary>
		/// 要素ごとに Clone したリストを作成します (深いコピー)。
		/// </summary>
		public static List<T> Clone<T>(List<T> list) where T : ICloneable
		{
			return list.ConvertAll(item => (T)item.Clone());
		}
	}
}
