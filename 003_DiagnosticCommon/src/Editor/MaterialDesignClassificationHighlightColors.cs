/*
 * Maps classification type names, such as "class name" or "keyword", to AvalonEdit highlighting
 * colors for a dark-style code editor, taking the default text color from the "MaterialDesignBody"
 * resource via XamlUtil.FindResource. Each color is a property with a protected setter, so a
 * derived class can replace it. The lookup map is only built on the first GetBrush call, and each
 * color is read and frozen at that point. A derived class can therefore still swap colors in its
 * own constructor, but any change made after the first lookup is never seen.
 */
using ICSharpCode.AvalonEdit.Highlighting;
using RoslynPad.Editor;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Windows.Media;

using Diagnostic.Common.Util;

namespace Diagnostic.Common.Editor
{
    public class MaterialDesignClassificationHighlightColors : IClassificationHighlightColors
    {
        /// <summary>
        /// Built by the factory set in the constructor, the first time GetOrCreateMap reads Value;
        /// after that the same dictionary is reused.
        /// </summary>
        private readonly Lazy<ImmutableDictionary<string, HighlightingColor>> _map;

        #region Properties

        /// <summary>
        /// Returned by GetBrush for any classification name that is not in the map.
        /// </summary>
        public HighlightingColor DefaultBrush { get; protected set; } = new HighlightingColor
        {
            Foreground = new SimpleHighlightingBrush(XamlUtil.FindResource<SolidColorBrush>("MaterialDesignBody").Color)
        };

        public HighlightingColor TypeBrush { get; protected set; } = new HighlightingColor
        {
            Foreground = new SimpleHighlightingBrush(Color.FromRgb(78, 201, 178))
        };

        public HighlightingColor MethodBrush { get; protected set; } = new HighlightingColor
        {
            Foreground = new SimpleHighlightingBrush(Color.FromRgb(225, 225, 142))
        };

        public HighlightingColor CommentBrush { get; protected set; } = new HighlightingColor()
        {
            Foreground = new SimpleHighlightingBrush(Colors.Green)
        };

        public HighlightingColor XmlCommentBrush { get; protected set; } = new HighlightingColor()
        {
            Foreground = new SimpleHighlightingBrush(Colors.Gray)
        };

        public HighlightingColor KeywordBrush { get; protected set; } = new HighlightingColor
        {
            Foreground = new SimpleHighlightingBrush(Color.FromRgb(63, 144, 212))
        };

        public HighlightingColor PreprocessorKeywordBrush { get; protected set; } = new HighlightingColor
        {
            Foreground = new SimpleHighlightingBrush(Colors.Gray)
        };

        public HighlightingColor StringBrush { get; protected set; } = new HighlightingColor
        {
            Foreground = new SimpleHighlightingBrush(Color.FromRgb(214, 157, 136))
        };

        /// <summary>
        /// The background alpha is 150 of 255, about 59% opacity, so the text behind a matched
        /// brace stays readable.
        /// </summary>
        public HighlightingColor BraceMatchingBrush { get; protected set; } = new HighlightingColor
        {
            Foreground = new SimpleHighlightingBrush(XamlUtil.FindResource<SolidColorBrush>("MaterialDesignBody").Color),
            Background = new SimpleHighlightingBrush(Color.FromArgb(150, 219, 224, 204)),
        };

        /// <summary>
        /// Sets only the font weight and no colors.
        /// </summary>
        public HighlightingColor StaticSymbolBrush { get; protected set; } = new HighlightingColor
        {
            FontWeight = System.Windows.FontWeights.Bold
        };

        #endregion

        #region Constructors

        public MaterialDesignClassificationHighlightColors()
        {
            // Several names share one instance, for example all the type kinds use TypeBrush, so
            // AsFrozen often sees an object that is already frozen. Note that "xml doc comment -
            // text" uses CommentBrush, not XmlCommentBrush.
            _map = new Lazy<ImmutableDictionary<string, HighlightingColor>>(() => new Dictionary<string, HighlightingColor>
            {
                ["class name"] = AsFrozen(TypeBrush),
                ["struct name"] = AsFrozen(TypeBrush),
                ["interface name"] = AsFrozen(TypeBrush),
                ["delegate name"] = AsFrozen(TypeBrush),
                ["enum name"] = AsFrozen(TypeBrush),
                ["module name"] = AsFrozen(TypeBrush),
                ["type parameter name"] = AsFrozen(TypeBrush),
                ["method name"] = AsFrozen(MethodBrush),
                ["comment"] = AsFrozen(CommentBrush),
                ["static symbol"] = AsFrozen(StaticSymbolBrush),
                ["xml doc comment - attribute name"] = AsFrozen(XmlCommentBrush),
                ["xml doc comment - attribute quotes"] = AsFrozen(XmlCommentBrush),
                ["xml doc comment - attribute value"] = AsFrozen(XmlCommentBrush),
                ["xml doc comment - cdata section"] = AsFrozen(XmlCommentBrush),
                ["xml doc comment - comment"] = AsFrozen(XmlCommentBrush),
                ["xml doc comment - delimiter"] = AsFrozen(XmlCommentBrush),
                ["xml doc comment - entity reference"] = AsFrozen(XmlCommentBrush),
                ["xml doc comment - name"] = AsFrozen(XmlCommentBrush),
                ["xml doc comment - processing instruction"] = AsFrozen(XmlCommentBrush),
                ["xml doc comment - text"] = AsFrozen(CommentBrush),
                ["keyword"] = AsFrozen(KeywordBrush),
                ["keyword - control"] = AsFrozen(KeywordBrush),
                ["preprocessor keyword"] = AsFrozen(PreprocessorKeywordBrush),
                ["string"] = AsFrozen(StringBrush),
                ["string - verbatim"] = AsFrozen(StringBrush),
                ["brace matching"] = AsFrozen(BraceMatchingBrush),
            }.ToImmutableDictionary());
        }

        #endregion 

        #region Methods

        /// <summary>
        /// Virtual so a subclass can supply a different map; GetBrush always reads through this
        /// method.
        /// </summary>
        protected virtual ImmutableDictionary<string, HighlightingColor> GetOrCreateMap() => _map.Value;

        public HighlightingColor GetBrush(string classificationTypeName)
        {
            // On a miss, TryGetValue leaves result null, and the fallback on the next line handles
            // that case.
            GetOrCreateMap().TryGetValue(classificationTypeName, out var result);
            // DefaultBrush is frozen here when first used, because the map never contains it.
            return result ?? AsFrozen(DefaultBrush);
        }

        /// <summary>
        /// Freezes the instance in place and returns it, so the colors that were handed out cannot
        /// later be changed through the shared object.
        /// </summary>
        private static HighlightingColor AsFrozen(HighlightingColor color)
        {
            if (!color.IsFrozen)
            {
                color.Freeze();
            }
            return color;
        }

        #endregion
    }

}
