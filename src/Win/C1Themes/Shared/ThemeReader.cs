using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using C1.Win.C1Themes.Shared.Utils;

namespace C1.Win.C1Themes.Shared
{
	/// <summary>
	/// Reads typed values by backslash-separated path from an application theme (a C1Theme). A
	/// value that is missing or does not parse gives the default.
	/// </summary>
	public class ThemeReader
	{
		private delegate bool Parser<T>(string text, out T value);

		private static readonly Dictionary<Type, Delegate> _customParsers = new Dictionary<Type, Delegate>
		{
			{ typeof(Point), (Parser<Point>)ThemeValueConverter.TryParse },
			{ typeof(Blend), (Parser<Blend>)ThemeValueConverter.TryParse },
			{ typeof(bool), (Parser<bool>)ThemeValueConverter.TryParse },
			{ typeof(ThemeBrush), (Parser<ThemeBrush>)ThemeBrush.TryParse },
		};

		private readonly C1Theme _theme;

		public ThemeReader(object theme)
		{
			_theme = (C1Theme)theme;
		}

		public Version Version
		{
			get
			{
				return _theme.Version;
			}
		}

		public bool IsPropertyExists(string path)
		{
			string text;
			return _theme.TryGetValue(path, out text);
		}

		public bool IsVariableDefine(string name)
		{
			return IsPropertyExists(name);
		}

		public string GetString(string path, string defaultValue)
		{
			string text;
			return _theme.TryGetValue(path, out text) ? text : defaultValue;
		}

		public T GetEnum<T>(string path, T defaultValue) where T : struct
		{
			return Read<T>(path, defaultValue, Enum.TryParse<T>);
		}

		public T ReadEnumVariable<T>(string name, T defaultValue) where T : struct
		{
			return GetEnum(name, defaultValue);
		}

		public bool GetBoolean(string path, bool defaultValue)
		{
			return Read<bool>(path, defaultValue, ThemeValueConverter.TryParse);
		}

		/// <summary>
		/// The value is a font in the invariant text form, e.g. "Segoe UI, 9pt, style=Bold".
		/// </summary>
		public Font GetFont(string path)
		{
			string text = GetString(path, null);
			return text == null ? null : (Font)new FontConverter().ConvertFromInvariantString(text);
		}

		/// <summary>
		/// The value is the image file (e.g. PNG) in base64.
		/// </summary>
		public Image GetImage(string path, Image defaultValue)
		{
			string text = GetString(path, null);
			return text == null ? defaultValue : Image.FromStream(new MemoryStream(Convert.FromBase64String(text)));
		}

		public Color ReadColorVariable(string name)
		{
			return Read<Color>(name, Color.Empty, ThemeValueConverter.TryParse);
		}

		public ColorBlend ReadColorBlendVariable(string name)
		{
			return ReadColorBlendVariable(name, null);
		}

		public ColorBlend ReadColorBlendVariable(string name, ColorBlend defaultValue)
		{
			return Read(name, defaultValue, ThemeValueConverter.TryParse);
		}

		/// <summary>
		/// T is Point, Blend, bool or ThemeBrush.
		/// </summary>
		public T ReadCustomVariable<T>(string name, T defaultValue)
		{
			return Read(name, defaultValue, (Parser<T>)_customParsers[typeof(T)]);
		}

		private T Read<T>(string path, T defaultValue, Parser<T> parse)
		{
			T value;
			string text;
			return _theme.TryGetValue(path, out text) && parse(text, out value) ? value : defaultValue;
		}
	}
}
