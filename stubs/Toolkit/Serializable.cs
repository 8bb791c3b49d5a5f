// 作者のライブラリ Toolkit の代役 (stubs/)。本物は入手できないため、呼び出し側から書き起こしたもの。
using System;
using System.IO;
using System.Xml.Serialization;

namespace Toolkit
{
	/// <summary>
	/// 実行ファイルと同じ名前で拡張子だけが異なるファイルへ、XML として保存・復元できるオブジェクトの基底クラス。
	/// </summary>
	public class Serializable
	{
		/// <summary>
		/// このオブジェクトを「実行ファイル名 + 拡張子」のファイルへ XML で書き込みます。
		/// </summary>
		protected void Serialize(string extension)
		{
			using (var stream = File.Create(GetPath(GetType(), extension)))
				new XmlSerializer(GetType()).Serialize(stream, this);
		}

		/// <summary>
		/// 「実行ファイル名 + 拡張子」のファイルから読み込みます。ファイルが無ければ例外を投げます。
		/// </summary>
		protected static T Deserialize<T>(string extension)
		{
			using (var stream = File.OpenRead(GetPath(typeof(T), extension)))
				return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
		}

		// 保存する型を持つ実行ファイル (bk.exe) の横: bk.cfg, bk.dat, bk.log
		private static string GetPath(Type type, string extension)
		{
			return Path.ChangeExtension(type.Assembly.Location, extension);
		}
	}
}
