/*
 * Base of every theme brush type, and the registry that maps each concrete type to the type token
 * written at the start of its serialized form. Serialize writes that token and then lets the
 * subclass append its fields through SerializeTo. TryParse reads the token, builds an empty
 * instance through the registered factory, and lets DeserializeFrom read the remaining tokens in
 * the same order. Duplicate and ICloneable.Clone create a fresh instance of the runtime type and
 * fill it through CopyFrom.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using C1.Win.C1Themes.Shared.Utils;
using DrawingColor = System.Drawing.Color;

namespace C1.Win.C1Themes.Shared
{
    internal abstract class ThemeBrush : ICloneable
    {
        /// <summary>
        /// Both maps are filled once in the static constructor and only read afterwards; each is
        /// the inverse of the other.
        /// </summary>
        private static readonly Dictionary<Type, string> _stringFormatByTypeMap = new Dictionary<Type, string>();
        private static readonly Dictionary<string, BrushCreator> _factoryByStringFormatMap = new Dictionary<string, BrushCreator>();

        static ThemeBrush()
        {
            // Each token and type must be unique, as Dictionary.Add throws on a repeated key in
            // either map.
            AddType(typeof (SolidThemeBrush), "ThemeSolidBrush", () => new SolidThemeBrush());
            AddType(typeof (TwoColorLinearThemeBrush), "ThemeTwoColorLinearBrush", () => new TwoColorLinearThemeBrush());
            AddType(typeof (MultiColorLinearThemeBrush), "ThemeMultiColorLinearBrush", () => new MultiColorLinearThemeBrush());
            AddType(typeof (TwoColorRadialThemeBrush), "ThemeTwoColorRadialBrush", () => new TwoColorRadialThemeBrush());
            AddType(typeof (MultiColorRadialThemeBrush), "ThemeMultiColorRadialBrush", () => new MultiColorRadialThemeBrush());
        }

        protected abstract void SerializeTo(Utils.ThemeValueStore writer);
        protected abstract bool DeserializeFrom(Utils.ThemeValueStore reader);

        public abstract void CopyFrom(ThemeBrush source);
        public abstract Brush CreateBrush(Rectangle rect);
        public abstract bool IsSizeDependent();

        public ThemeBrush Duplicate()
        {
            // Needs a public parameterless constructor on the runtime type, which each registered
            // brush has. CopyFrom assigns Blend and ColorBlend by reference, so the copy shares
            // those objects with the original.
            ThemeBrush clone = (ThemeBrush)Activator.CreateInstance(GetType());
            clone.CopyFrom(this);
            return clone;
        }

        public string Serialize()
        {
            Utils.ThemeValueStore writer = new Utils.ThemeValueStore();
            // A type not registered in the static constructor throws KeyNotFoundException here.
            writer.Write(_stringFormatByTypeMap[GetType()]);
            SerializeTo(writer);
            return writer.GetResult();
        }

        public static bool AreEqual(ThemeBrush brush1, ThemeBrush brush2)
        {
            if (brush1 == null && brush2 == null)
            {
                return true;
            }
            // Exactly one null gives false; two non-null brushes compare by value through the
            // overridden Equals.
            if (brush1 == null && brush2 != null ||
                brush1 != null && brush2 == null)
            {
                return false;
            }
            return brush1.Equals(brush2);
        }

        public static bool TryParse(string source, out ThemeBrush brush)
        {
            // brush stays null on every failure path, including an unknown type token or a
            // subclass that rejects its fields.
            brush = null;

            ThemeValueStore reader = new ThemeValueStore(source);
            if (reader.TryReadNext() == false)
            {
                return false;
            }

            BrushCreator factory;
            if (_factoryByStringFormatMap.TryGetValue(reader.Value, out factory) == false)
            {
                return false;
            }

            ThemeBrush resultBrush = factory();
            // The partly filled instance is dropped if any field token is missing or malformed.
            if (resultBrush.DeserializeFrom(reader) == false)
            {
                return false;
            }

            brush = resultBrush;
            return true;
        }

        object ICloneable.Clone()
        {
            return Duplicate();
        }

        private static void AddType(Type type, string stringBrushTypePart, BrushCreator factory)
        {
            _stringFormatByTypeMap.Add(type, stringBrushTypePart);
            _factoryByStringFormatMap.Add(stringBrushTypePart, factory);
        }

        private delegate ThemeBrush BrushCreator();
    }
}
