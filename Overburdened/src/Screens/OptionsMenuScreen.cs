/*
 * Builds the options menu: entries for the controls, graphics and audio sub-menus, a language
 * selector and Back, shown on page A of the book with tooltips on page B. The selector lists a
 * System entry followed by one entry per supported culture code. Choosing an entry writes the
 * culture into Settings and rebuilds the language tooltip. CreateLanguageWidget fills the language
 * properties during OnEnter, and OnExit clears them and saves the settings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SolvaRel.Framework;
using SolvaRel.Graphics;
using SolvaRel.Widgets;
using SolvaRel.Widgets.Common;
using SolvaRel.Utility;
using Overburdened.Widgets;

namespace Overburdened.Screens
{
    /// <summary>
    /// The global options menu.
    /// </summary>
    public class OptionsMenuScreen : MenuScreen
    {
        #region public

        protected override void OnEnter()
        {
            base.OnEnter();
            Settings settings = Settings.Instance.Value;

            CompositeWidget frameWidget;
            frameWidget = CreateTitledFrameWidget();

            CreateBookHeaderWidget("HeaderOptions");

            TextWidget controlsWidget;
            controlsWidget = CreateMenuLabelWidget("Controls", () => EnterSubMenu("ControlsMenu"));

            TextWidget controlsTooltipWidget;
            controlsTooltipWidget = CreateTooltipWidget("ControlsTooltip");

            TextWidget graphicsWidget;
            graphicsWidget = CreateMenuLabelWidget("Graphics", () => EnterSubMenu("GraphicsMenu"));

            TextWidget graphicsTooltipWidget;
            graphicsTooltipWidget = CreateTooltipWidget("GraphicsTooltip");

            TextWidget audioWidget;
            audioWidget = CreateMenuLabelWidget("Audio", () => EnterSubMenu("AudioMenu"));

            TextWidget audioTooltipWidget;
            audioTooltipWidget = CreateTooltipWidget("AudioTooltip");

            TextWidget backWidget;
            backWidget = CreateMenuLabelWidget("Back", Back);

            TextWidget backTooltipWidget;
            backTooltipWidget = CreateTooltipWidget("OptionsBackTooltip");

            ListWidget bookListWidget;
            bookListWidget = CreateMenuListWidget();
            bookListWidget.Add(PreparePageBSwapperWidget(controlsWidget, controlsTooltipWidget));
            bookListWidget.Add(PreparePageBSwapperWidget(graphicsWidget, graphicsTooltipWidget));
            bookListWidget.Add(PreparePageBSwapperWidget(audioWidget, audioTooltipWidget));
            // The language entry is added as built, without PreparePageBSwapperWidget, because its
            // tooltip comes from the selector's focus callbacks.
            bookListWidget.Add(CreateLanguageWidget());
            bookListWidget.Add(PreparePageBSwapperWidget(backWidget, backTooltipWidget));
            bookListWidget.FocusedWidgetDecorator = CreateMenuFocusedWidgetDecorator();
            // Initial focus goes to the Back entry rather than to the first one.
            backWidget.RequestFocus();

            BookWidget.PageA.Add(bookListWidget);

            frameWidget.Add(BookWidget);
            frameWidget.Add(CreateBackInputWidget());
            frameWidget.RefreshLayout();

            RootDrawable = RootWidget = frameWidget;
        }

        #endregion

        #region implementation

        /// <summary>
        /// Codes are kept in selector order, offset by one: code i is entry i + 1 in
        /// LanguageNamesAndCodes.
        /// </summary>
        private List<string> SupportedCultureInfoCodes
        {
            get;
            set;
        }

        /// <summary>
        /// Holds the display name and culture code of each selector entry. Entry 0 is the localized
        /// System label with a null code, and a name is null when the culture lookup failed.
        /// </summary>
        private List<Pair<string, string>> LanguageNamesAndCodes
        {
            get;
            set;
        }

        private ValueSelectorWidget<Pair<string, string>> LanguageSelectorWidget
        {
            get;
            set;
        }

        private ListWidget LanguageSelectorTooltipWidget
        {
            get;
            set;
        }

        private Widget LanguageTooltipWidget
        {
            get;
            set;
        }

        private Widget SystemTooltipWidget
        {
            get;
            set;
        }

        private TextWidget LanguageOptionWidget
        {
            get;
            set;
        }

        /// <summary>
        /// Builds the selector and its tooltip widgets, stores them in the properties above, and
        /// selects the saved custom culture if there is one. It returns a container holding the
        /// selector and its Language label.
        /// </summary>
        private Widget CreateLanguageWidget()
        {
            CompositeWidget containerWidget;
            containerWidget = new CompositeWidget
            {
                AutoRefreshLayout = false,
                Alignment = Alignment.TopLeft,
                MeasureTypes = MeasureTypes.WrapContent,
            };

            // Holds the language tooltip content for page B, which RefreshLanguageTooltip clears
            // and refills.
            LanguageSelectorTooltipWidget = new ListWidget
            {
                AutoRefreshLayout = false,
                MeasureTypes = MeasureTypes.WrapContent,
                Alignment = Alignment.TopCenter,
                Padding = Padding.ForTop(36),
                ChildWidgetDistance = 4,
            };

            LanguageTooltipWidget = CreateTooltipWidget("LanguageTooltip");
            LanguageTooltipWidget.Alignment = Alignment.TopLeft;

            SystemTooltipWidget = CreateTooltipWidget("SystemTooltip");
            SystemTooltipWidget.Alignment = Alignment.TopLeft;

            // Starts with an empty builder, which RefreshLanguageTooltip fills with the selected
            // language.
            LanguageOptionWidget = CreateTextWidget(
                OverburdenedGame.DefaultWidgetStyle,
                OverburdenedGame.TitleFont,
                new System.Text.StringBuilder(),
                null,
                true);
            LanguageOptionWidget.Alignment = Alignment.TopCenter;
            LanguageOptionWidget.GraphicSprite.Instance = OverburdenedGame.MenuFontInstance;

            SupportedCultureInfoCodes = Settings.GatherSupportedCultureInfoCodes();

            string systemLabel;
            systemLabel = LoadLocalizedString(Assets, "MenuLabels.resx", "System");

            LanguageNamesAndCodes = new List<Pair<string, string>>();
            LanguageNamesAndCodes.Add(new Pair<string, string>(systemLabel, null));
            foreach (var cultureInfoCode in SupportedCultureInfoCodes)
            {
                try
                {
                    CultureInfo cultureInfo;
                    cultureInfo = CultureInfo.GetCultureInfo(cultureInfoCode);
                    string languageName;
                    // A specific culture is named by its parent, so en-US shows the native name of
                    // en; the name is then title-cased with the current culture's rules.
                    languageName = cultureInfo.IsNeutralCulture ? cultureInfo.NativeName : cultureInfo.Parent.NativeName;
                    languageName = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(languageName);
                    LanguageNamesAndCodes.Add(new Pair<string, string>(languageName, cultureInfoCode));
                }
                catch (Exception)
                {
                    // An unresolvable code keeps its entry with a null name, and the tooltip then
                    // shows the code alone.
                    LanguageNamesAndCodes.Add(new Pair<string, string>(null, cultureInfoCode));
                }
            }

            Settings settings;
            settings = Settings.Instance.Value;

            LanguageSelectorWidget = new ValueSelectorWidget<Pair<string, string>>(
                OverburdenedGame.DefaultWidgetStyle,
                LanguageNamesAndCodes);
            if (settings.CustomCultureSet)
            {
                int index;
                // Maps the saved code to a selector entry by adding one for the System entry.
                // Example: with codes [en, de] and saved de, IndexOf gives 1, so entry 2 is
                // selected. A saved code missing from the list gives -1, which becomes 0 and
                // selects System.
                index = SupportedCultureInfoCodes.IndexOf(settings.CustomCultureInfoCode);
                ++index;
                if (0 <= index && index < LanguageNamesAndCodes.Count)
                {
                    LanguageSelectorWidget.SetSelected(index);
                }
            }
            LanguageSelectorWidget.CyclicSelection = false;
            LanguageSelectorWidget.ValueChanged += LanguageChanged;
            // Gaining focus shows the language tooltip on page B, and losing focus clears page B.
            LanguageSelectorWidget.FocusReceived = () => RefreshLanguageTooltip();
            LanguageSelectorWidget.FocusLost = () => BookWidget.PageB.Clear();

            containerWidget.Add(LanguageSelectorWidget);
            containerWidget.Add(CreateMenuLabelWidget("Language", null));

            return containerWidget;
        }

        /// <summary>
        /// Index 0 is the System entry and clears the custom culture; any other index stores that
        /// entry's code. SetChanged runs in both cases, before the tooltip is rebuilt for the new
        /// choice.
        /// </summary>
        private void LanguageChanged(int index, Pair<string, string> langNameCodePair)
        {
            Settings settings;
            settings = Settings.Instance.Value;

            if (index == 0)
            {
                settings.CustomCultureSet = false;
                settings.CustomCultureInfoCode = null;
            }
            else
            {
                settings.CustomCultureSet = true;
                settings.CustomCultureInfoCode = langNameCodePair.Item2;
            }
            Settings.SetChanged();

            RefreshLanguageTooltip();
        }

        /// <summary>
        /// Rebuilds page B for the current selection: the language tooltip, a line naming the
        /// selected language, and the system tooltip only when System is selected. The same widgets
        /// are reused each time, so the list is cleared before they are added again.
        /// </summary>
        private void RefreshLanguageTooltip()
        {
            LanguageSelectorTooltipWidget.Clear();
            LanguageSelectorTooltipWidget.Add(LanguageTooltipWidget);
            LanguageSelectorTooltipWidget.Add(LanguageOptionWidget);

            System.Text.StringBuilder builder;
            // The text widget's own builder is rewritten in place.
            builder = LanguageOptionWidget.Text.ValueBuilder;
            builder.Clear();

            Pair<string, string> langNameCodePair;
            langNameCodePair = LanguageSelectorWidget.SelectedValue;
            // Shows name and code when both exist, for example English (en). System shows only its
            // name because its code is null, and a failed lookup shows only the code.
            if (langNameCodePair.Item1 != null)
            {
                builder.Append(langNameCodePair.Item1);
                if (langNameCodePair.Item2 != null)
                {
                    builder.Append(" (");
                    builder.Append(langNameCodePair.Item2);
                    builder.Append(')');
                }
            }
            else if (langNameCodePair.Item2 != null)
            {
                builder.Append(langNameCodePair.Item2);
            }

            if (LanguageSelectorWidget.SelectedIndex == 0)
            {
                LanguageSelectorTooltipWidget.Add(SystemTooltipWidget);
            }

            // Page B is cleared first so that the tooltip list is its only content.
            BookWidget.PageB.Clear();
            BookWidget.PageB.Add(LanguageSelectorTooltipWidget);
            BookWidget.PageB.RefreshLayout();
        }

        /// <summary>
        /// Drops the language widgets and lists, runs the base exit, then calls Settings.Save so
        /// that a language picked here is written out.
        /// </summary>
        protected override void OnExit()
        {
            SupportedCultureInfoCodes = null;
            LanguageNamesAndCodes = null;
            LanguageSelectorWidget = null;
            LanguageSelectorTooltipWidget = null;
            SystemTooltipWidget = null;
            LanguageTooltipWidget = null;
            LanguageOptionWidget = null;
            base.OnExit();
            Settings.Save(false);
        }

        #endregion
    }
}
