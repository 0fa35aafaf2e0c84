#region NameSpace

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Configuration;
using System.Windows.Data;

using Dormenia.Common.Entities;

#endregion

namespace Dormenia.Common
{
    /// <summary>
    /// Holds no fields of its own; the only shared state is the two cached families stored in
    /// Application.Current.Properties, which every lookup reads and may overwrite.
    /// </summary>
    public static class FontFamilyHelper
    {

        /// <summary>
        /// WinForms label: when the family is installed, the whole Font is replaced by a new
        /// regular-style one at fontSize points (default 12), so a previous bold or italic style is
        /// not carried over. When the family is not found the label is left unchanged, size
        /// included.
        /// </summary>
        public static void SetLabelFontFamily(string ffName, ref System.Windows.Forms.Label lblObj, float fontSize = 12)
        {
            System.Drawing.FontFamily ff = GetWinFormFontFamily(ffName);
            if (ff != null)
            {
                lblObj.Font = new Font(ff, fontSize);
            }
        }

        /// <summary>
        /// WPF label: only FontFamily is replaced when the family is found. A fontSize of 0 or
        /// less, which is the default, keeps the label's current size, and nothing changes at all
        /// when the family is missing.
        /// </summary>
        public static void SetLabelFontFamily(string ffName, ref System.Windows.Controls.Label lblObj, double fontSize = 0)
        {
            System.Windows.Media.FontFamily wpfFF = GetWpfFontFamily(ffName);
            if (wpfFF != null)
            {
                lblObj.FontFamily = wpfFF;
                if (fontSize > 0)
                {
                    lblObj.FontSize = fontSize;
                }
            }
        }

        /// <summary>
        /// Button counterpart of the WinForms label overload, with the same 12-point default and
        /// the same no-op when the family name is unknown.
        /// </summary>
        public static void SetButtonFontFamily(string ffName, ref System.Windows.Forms.Button btnObj, float fontSize = 12)
        {
            System.Drawing.FontFamily ff = GetWinFormFontFamily(ffName);
            if (ff != null)
            {
                btnObj.Font = new Font(ff, fontSize);
            }
        }

        /// <summary>
        /// WPF button counterpart of the label overload; size 0 keeps the current size.
        /// </summary>
        public static void SetButtonFontFamily(string ffName, ref System.Windows.Controls.Button btnObj, double fontSize = 0)
        {
            System.Windows.Media.FontFamily wpfFF = GetWpfFontFamily(ffName);
            if (wpfFF != null)
            {
                btnObj.FontFamily = wpfFF;
                if (fontSize > 0)
                {
                    btnObj.FontSize = fontSize;
                }
            }
        }

        /// <summary>
        /// Used by the header builders below, which pass their size straight through, so a header
        /// size of 0 keeps the TextBlock's default size and an unknown family leaves both font and
        /// size untouched.
        /// </summary>
        public static void SetTextBlockFontFamily(string ffName, ref System.Windows.Controls.TextBlock txblObj, double fontSize = 0)
        {
            System.Windows.Media.FontFamily wpfFF = GetWpfFontFamily(ffName);
            if (wpfFF != null)
            {
                txblObj.FontFamily = wpfFF;
                if (fontSize > 0)
                {
                    txblObj.FontSize = fontSize;
                }
            }
        }

        /// <summary>
        /// TextBox counterpart with the same rules: family only when found, size only when above
        /// zero.
        /// </summary>
        public static void SetTextBoxFontFamily(string ffName, ref System.Windows.Controls.TextBox txtObj, double fontSize = 0)
        {
            System.Windows.Media.FontFamily wpfFF = GetWpfFontFamily(ffName);
            if (wpfFF != null)
            {
                txtObj.FontFamily = wpfFF;
                if (fontSize > 0)
                {
                    txtObj.FontSize = fontSize;
                }
            }
        }

        /// <summary>
        /// Looks up a GDI+ family by its exact Name. A cached entry with a matching name is
        /// returned first; otherwise every installed family is scanned, and the first match becomes
        /// the new cached entry, replacing the previous one. Only one family is cached at a time,
        /// so alternating requests for two names (for example the Burmese family and the default
        /// one) rescan the installed fonts on each switch. Returns null when no installed family
        /// has that name; a null ffName also ends as null, because Equals(null) is false on both
        /// paths.
        /// </summary>
        public static System.Drawing.FontFamily GetWinFormFontFamily(string ffName)
        {
            System.Drawing.FontFamily ff;
            // The stored object is cast back without a type check, so this key must only ever hold
            // a System.Drawing.FontFamily.
            if (System.Windows.Application.Current.Properties["CalnobexCurrentWinFormFontFamily"] != null)
            {
                ff = (System.Drawing.FontFamily)System.Windows.Application.Current.Properties["CalnobexCurrentWinFormFontFamily"];
                // string.Equals is ordinal and case-sensitive, so a name that differs only in case
                // misses the cache and also matches nothing in the scan.
                if (ff.Name.Equals(ffName))
                {
                    return (System.Drawing.FontFamily)System.Windows.Application.Current.Properties["CalnobexCurrentWinFormFontFamily"];
                }
            }

            // InstalledFontCollection reflects the fonts installed when the call runs; a new
            // instance is created on every cache miss.
            System.Drawing.Text.InstalledFontCollection allFontFamilyList = new System.Drawing.Text.InstalledFontCollection();

            foreach (System.Drawing.FontFamily item in allFontFamilyList.Families)
            {
                if (item.Name.Equals(ffName))
                {
                    // Storing the family before returning lets the next call with the same name
                    // take the early return above.
                    System.Windows.Application.Current.Properties["CalnobexCurrentWinFormFontFamily"] = item;
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Looks up a WPF family by its Source, the family name string it was created from, using
        /// the same single-slot cache idea under its own key. Returns null when no system family
        /// has that exact Source.
        /// </summary>
        public static System.Windows.Media.FontFamily GetWpfFontFamily(string ffName)
        {
            System.Windows.Media.FontFamily wpfFF;

            // This key is separate from the WinForms one, so the two caches never overwrite each
            // other and the cast below never meets a GDI+ family.
            if (System.Windows.Application.Current.Properties["CalnobexCurrentWpfFontFamily"] != null)
            {
                wpfFF = (System.Windows.Media.FontFamily)System.Windows.Application.Current.Properties["CalnobexCurrentWpfFontFamily"];
                // Source comparison is exact and case-sensitive, like the WinForms lookup.
                if (wpfFF.Source.Equals(ffName))
                {
                    return (System.Windows.Media.FontFamily)System.Windows.Application.Current.Properties["CalnobexCurrentWpfFontFamily"];
                }
            }

            // SystemFontFamilies lists the families installed on the system; their Source values
            // are the names compared below.
            ICollection<System.Windows.Media.FontFamily> fontCollection = System.Windows.Media.Fonts.SystemFontFamilies;

            foreach (System.Windows.Media.FontFamily font in fontCollection)
            {
                if (font.Source.Equals(ffName))
                {
                    // The found family replaces whatever was cached before, whether or not it
                    // matched.
                    System.Windows.Application.Current.Properties["CalnobexCurrentWpfFontFamily"] = font;
                    return font;
                }
            }
            // Null when the font is not installed; the template builders then leave the font unset.
            return null;
        }

        /// <summary>
        /// Builds a centred, localised header TextBlock in one language. It is returned as object
        /// so it can be assigned directly to a column Header. The text comes from the message table
        /// for language and headerKey, and the family and size are applied through
        /// SetTextBlockFontFamily.
        /// </summary>
        public static object GetColumnHeaderTextBlock(string language, string headerKey, string fontFamilyName, double fontSize)
        {
            TextBlock tBlock = new TextBlock();
            tBlock.Text = Messages.GetMessageByKey(language, headerKey);
            tBlock.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            tBlock.VerticalAlignment = VerticalAlignment.Center;
            SetTextBlockFontFamily(fontFamilyName, ref tBlock, fontSize);
            return tBlock;
        }

        /// <summary>
        /// Same header, plus an estimated width of 7 units per character of trimmed text and 10
        /// units of padding. A header whose text trims to "Room" gives 4 * 7 + 10 = 38, which the
        /// callers raise to their floor of 60. The estimate does not depend on the chosen font or
        /// size.
        /// </summary>
        public static object GetColumnHeaderTextBlock(string language, string headerKey, string fontFamilyName, double fontSize,out double colMinWidth)
        {
            TextBlock tBlock = new TextBlock();
            tBlock.Text = Messages.GetMessageByKey(language, headerKey);
            tBlock.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            tBlock.VerticalAlignment = VerticalAlignment.Center;
            SetTextBlockFontFamily(fontFamilyName, ref tBlock, fontSize);
            // Trimming keeps leading or trailing spaces in the message from widening the column.
            colMinWidth = tBlock.Text.Trim().Length * 7 + 10;
            return tBlock;
        }

        /// <summary>
        /// Builds a two-language header as a horizontal StackPanel: the first-language text, a "/"
        /// separator, then the second-language text. Each text uses its own font and size, so two
        /// different scripts can sit side by side.
        /// </summary>
        public static object GetColumnHeaderStackPanel(string language1, string language2, string headerKey,
                                                    string fontFamilyName1, string fontFamilyName2, double fontSize1, double fontSize2)
        {
            StackPanel sPanel = new StackPanel();
            sPanel.Orientation = System.Windows.Controls.Orientation.Horizontal;
            TextBlock tBlock1 = new TextBlock();
            tBlock1.Text = Messages.GetMessageByKey(language1, headerKey);
            tBlock1.VerticalAlignment = VerticalAlignment.Center;
            SetTextBlockFontFamily(fontFamilyName1, ref tBlock1, fontSize1);

            TextBlock tBlock2 = new TextBlock();
            tBlock2.Text = "/";
            // The separator takes the larger of the two sizes so it matches the taller text; with
            // sizes 12 and 16 it gets 16.
            tBlock2.FontSize = fontSize1 > fontSize2 ? fontSize1 : fontSize2;
            tBlock2.VerticalAlignment = VerticalAlignment.Center;
            // Two units of space on each side keep the slash from touching either text.
            tBlock2.Margin = new Thickness(2, 0, 2, 0);

            TextBlock tBlock3 = new TextBlock();
            tBlock3.Text = Messages.GetMessageByKey(language2, headerKey);
            tBlock3.VerticalAlignment = VerticalAlignment.Center;
            SetTextBlockFontFamily(fontFamilyName2, ref tBlock3, fontSize2);

            sPanel.Children.Add(tBlock1);
            sPanel.Children.Add(tBlock2);
            sPanel.Children.Add(tBlock3);
            sPanel.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            sPanel.VerticalAlignment = VerticalAlignment.Center;

            return sPanel;
        }

        /// <summary>
        /// Width-estimating variant: it counts the trimmed texts plus the one-character slash.
        /// Texts "Room" and "Zimmer" give 4 + 1 + 6 = 11 characters, so 11 * 7 + 10 = 87, which the
        /// dual-header callers raise to at least 100. The 2-unit margins and any difference between
        /// the two font sizes are not part of the estimate.
        /// </summary>
        public static object GetColumnHeaderStackPanel(string language1, string language2, string headerKey,
                                                                string fontFamilyName1, string fontFamilyName2, double fontSize1, double fontSize2,out double colMinWidth)
        {
            StackPanel sPanel = new StackPanel();
            sPanel.Orientation = System.Windows.Controls.Orientation.Horizontal;
            TextBlock tBlock1 = new TextBlock();
            tBlock1.Text = Messages.GetMessageByKey(language1, headerKey);
            tBlock1.VerticalAlignment = VerticalAlignment.Center;
            SetTextBlockFontFamily(fontFamilyName1, ref tBlock1, fontSize1);

            TextBlock tBlock2 = new TextBlock();
            tBlock2.Text = "/";
            tBlock2.FontSize = fontSize1 > fontSize2 ? fontSize1 : fontSize2;
            tBlock2.VerticalAlignment = VerticalAlignment.Center;
            tBlock2.Margin = new Thickness(2, 0, 2, 0);

            TextBlock tBlock3 = new TextBlock();
            tBlock3.Text = Messages.GetMessageByKey(language2, headerKey);
            tBlock3.VerticalAlignment = VerticalAlignment.Center;
            SetTextBlockFontFamily(fontFamilyName2, ref tBlock3, fontSize2);
            sPanel.Children.Add(tBlock1);
            sPanel.Children.Add(tBlock2);
            sPanel.Children.Add(tBlock3);
            sPanel.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            sPanel.VerticalAlignment = VerticalAlignment.Center;

            string str = tBlock1.Text.Trim() + tBlock2.Text + tBlock3.Text.Trim();
            colMinWidth = str.Length * 7 + 10;
            return sPanel;
        }

        #region Reset combobox or listbox fonts

        //重置 Department 字型
        public static void ResetDepartmentDisplay(ref System.Windows.Controls.ComboBox cbDepartment,
                                                  string firstFieldName = "NameLang1", string secondFieldName = "NameLang2")
        {
            string uiLanguage, inputType, lang1, lang2, fontFamily1, fontFamily2;
            double fontSize1, fontSize2;

            // The 8-argument overload already swaps in the UI language's font and size for the
            // first text when inputType is "single", so no further adjustment is needed here.
            FontFamilyHelper.GetFontParamValues(out  uiLanguage, out inputType, out lang1, out lang2, out  fontFamily1, out  fontFamily2, out  fontSize1, out  fontSize2);

            DataTemplate tplDepartmement = new DataTemplate();
            // DataType ties the template to Department items. The binding paths below are resolved
            // against each item and default to NameLang1 and NameLang2.
            tplDepartmement.DataType = typeof(Dormenia.Common.Entities.Department);

            // FrameworkElementFactory describes the item visual tree in code; every displayed item
            // gets its own horizontal StackPanel built from this description.
            FrameworkElementFactory stackPanelFactory = new FrameworkElementFactory(typeof(StackPanel));
            stackPanelFactory.Name = "myComboFactory";
            stackPanelFactory.SetValue(StackPanel.OrientationProperty, System.Windows.Controls.Orientation.Horizontal);

            FrameworkElementFactory fe1 = new FrameworkElementFactory(typeof(TextBlock));
            fe1.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding(firstFieldName));
            // A missing family leaves the item text in the font inherited from the combo box, but
            // the size is still set on the next step.
            System.Windows.Media.FontFamily wpfFF1 = FontFamilyHelper.GetWpfFontFamily(fontFamily1);
            if (wpfFF1 != null)
            {
                fe1.SetValue(TextBlock.FontFamilyProperty, wpfFF1);
            }
            fe1.SetValue(TextBlock.FontSizeProperty, fontSize1);
            stackPanelFactory.AppendChild(fe1);

            // GetFontParamValues only trims inputType, so it is lowercased here. Any casing of
            // "multi" adds the separator and the second-language text; every other value shows
            // only the first name.
            if (inputType.ToLower().Trim().Equals("multi"))
            {
                FrameworkElementFactory fe2 = new FrameworkElementFactory(typeof(TextBlock));


                // A bottom margin of 5 lifts the 18-unit slash relative to the names; this
                // combo-box separator is styled differently from the list-box one.
                fe2.SetValue(TextBlock.MarginProperty, new Thickness(2, 0, 2, 5));
                fe2.SetValue(TextBlock.FontSizeProperty, 18.0);
                fe2.SetValue(TextBlock.TextProperty, "/");
                stackPanelFactory.AppendChild(fe2);

                FrameworkElementFactory fe3 = new FrameworkElementFactory(typeof(TextBlock));
                fe3.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding(secondFieldName));
                System.Windows.Media.FontFamily wpfFF3 = FontFamilyHelper.GetWpfFontFamily(fontFamily2);
                if (wpfFF3 != null) fe3.SetValue(TextBlock.FontFamilyProperty, wpfFF3);
                fe3.SetValue(TextBlock.FontSizeProperty, fontSize2);
                stackPanelFactory.AppendChild(fe3);
            }
            tplDepartmement.VisualTree = stackPanelFactory;

            // Assigning ItemTemplate replaces any template set earlier, in XAML or by a previous
            // call, so calling again rebuilds the template from the current settings.
            cbDepartment.ItemTemplate = tplDepartmement;
        }

        /// <summary>
        /// List-box counterpart of the combo-box Department template. The only difference is the
        /// separator: a spaced " / " at size 14 with no margin.
        /// </summary>
        public static void ResetDepartmentDisplay(ref System.Windows.Controls.ListBox listDepartment,
                                                  string firstFieldName = "NameLang1", string secondFieldName = "NameLang2")
        {
            string uiLanguage, inputType, lang1, lang2, fontFamily1, fontFamily2;
            double fontSize1, fontSize2;

            FontFamilyHelper.GetFontParamValues(out uiLanguage, out inputType, out lang1, out lang2, out fontFamily1, out fontFamily2, out fontSize1, out fontSize2);

            DataTemplate tplDepartmement = new DataTemplate();
            tplDepartmement.DataType = typeof(Dormenia.Common.Entities.Department);

            FrameworkElementFactory stackPanelFactory = new FrameworkElementFactory(typeof(StackPanel));
            stackPanelFactory.Name = "myComboFactory";
            stackPanelFactory.SetValue(StackPanel.OrientationProperty, System.Windows.Controls.Orientation.Horizontal);

            FrameworkElementFactory fe1 = new FrameworkElementFactory(typeof(TextBlock));
            fe1.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding(firstFieldName));
            System.Windows.Media.FontFamily wpfFF1 = FontFamilyHelper.GetWpfFontFamily(fontFamily1);
            if (wpfFF1 != null) fe1.SetValue(TextBlock.FontFamilyProperty, wpfFF1);
            fe1.SetValue(TextBlock.FontSizeProperty, fontSize1);
            stackPanelFactory.AppendChild(fe1);

            // Same case-insensitive "multi" test as the combo-box version.
            if (inputType.ToLower().Trim().Equals("multi"))
            {
                FrameworkElementFactory fe2 = new FrameworkElementFactory(typeof(TextBlock));

                fe2.SetValue(TextBlock.TextProperty, " / ");
                fe2.SetValue(TextBlock.FontSizeProperty, 14.0);
                stackPanelFactory.AppendChild(fe2);

                FrameworkElementFactory fe3 = new FrameworkElementFactory(typeof(TextBlock));
                fe3.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding(secondFieldName));
                System.Windows.Media.FontFamily wpfFF3 = FontFamilyHelper.GetWpfFontFamily(fontFamily2);
                if (wpfFF3 != null) fe3.SetValue(TextBlock.FontFamilyProperty, wpfFF3);
                fe3.SetValue(TextBlock.FontSizeProperty, fontSize2);
                stackPanelFactory.AppendChild(fe3);
            }
            tplDepartmement.VisualTree = stackPanelFactory;


            listDepartment.ItemTemplate = tplDepartmement;

        }


        //重置 AccountType 字型
        public static void ResetAccountTypeDisplay(ref System.Windows.Controls.ComboBox cbAccountType,
                                                  string firstFieldName = "NameLang1", string secondFieldName = "NameLang2")
        {
            // Reads the settings directly instead of through GetFontParamValues. inputType is
            // neither trimmed nor lowercased here, so the "single" override below needs the exact
            // value, while the "multi" test further down lowercases and trims.
            string uiLanguage = ParameterSender.GetParameterValue("CurrentUILanguage").ToString();
            string lang1 = ConfigurationManager.AppSettings["MultiLanguageLang1"];
            string lang2 = ConfigurationManager.AppSettings["MultiLanguageLang2"];
            string inputType = ConfigurationManager.AppSettings["InputLanguageType"].ToString();

            // Each configured language maps to the Burmese family at size 16 when its trimmed name
            // is exactly "Burmese", and to the default family at size 12 otherwise.
            string fontFamily1 = lang1.Trim().Equals("Burmese") ? "Win Innwa" : "Microsoft YaHei";
            string fontFamily2 = lang2.Trim().Equals("Burmese") ? "Win Innwa" : "Microsoft YaHei";
            double fontSize1 = lang1.Trim().Equals("Burmese") ? 16 : 12;
            double fontSize2 = lang2.Trim().Equals("Burmese") ? 16 : 12;
            // In single mode the first text follows the current UI language instead of the first
            // configured language.
            if (inputType == "single")
            {
                lang1 = uiLanguage;
                fontFamily1 = uiLanguage.Trim().Equals("Burmese") ? "Win Innwa" : "Microsoft YaHei";
                fontSize1 = uiLanguage.Trim().Equals("Burmese") ? 16 : 12;
            }

            DataTemplate tplAccountType = new DataTemplate();
            // The template applies to AccountType items, bound through the same default
            // NameLang1/NameLang2 paths.
            tplAccountType.DataType = typeof(Dormenia.Common.Entities.AccountType);

            FrameworkElementFactory stackPanelFactory = new FrameworkElementFactory(typeof(StackPanel));
            stackPanelFactory.Name = "myComboFactory";
            stackPanelFactory.SetValue(StackPanel.OrientationProperty, System.Windows.Controls.Orientation.Horizontal);

            FrameworkElementFactory fe1 = new FrameworkElementFactory(typeof(TextBlock));
            fe1.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding(firstFieldName));
            System.Windows.Media.FontFamily wpfFF1 = FontFamilyHelper.GetWpfFontFamily(fontFamily1);
            if (wpfFF1 != null) fe1.SetValue(TextBlock.FontFamilyProperty, wpfFF1);
            fe1.SetValue(TextBlock.FontSizeProperty, fontSize1);
            stackPanelFactory.AppendChild(fe1);

            if (inputType.ToLower().Trim().Equals("multi"))
            {
                FrameworkElementFactory fe2 = new FrameworkElementFactory(typeof(TextBlock));

                // This separator sets no font size, so it takes the size inherited from the combo
                // box.
                fe2.SetValue(TextBlock.TextProperty, " / ");
                stackPanelFactory.AppendChild(fe2);

                FrameworkElementFactory fe3 = new FrameworkElementFactory(typeof(TextBlock));
                fe3.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding(secondFieldName));
                System.Windows.Media.FontFamily wpfFF3 = FontFamilyHelper.GetWpfFontFamily(fontFamily2);
                if (wpfFF3 != null) fe3.SetValue(TextBlock.FontFamilyProperty, wpfFF3);
                fe3.SetValue(TextBlock.FontSizeProperty, fontSize2);
                stackPanelFactory.AppendChild(fe3);
            }
            tplAccountType.VisualTree = stackPanelFactory;

            cbAccountType.ItemTemplate = tplAccountType;
        }

        /// <summary>
        /// KeyGroup combo-box template: the same settings logic as AccountType, with an unspaced
        /// "/" separator that also has no explicit size.
        /// </summary>
        public static void ResetKeyGroupDisplay(ref System.Windows.Controls.ComboBox cbKeyGroup,
                                                  string firstFieldName = "NameLang1", string secondFieldName = "NameLang2")
        {
            string uiLanguage = ParameterSender.GetParameterValue("CurrentUILanguage").ToString();
            string lang1 = ConfigurationManager.AppSettings["MultiLanguageLang1"];
            string lang2 = ConfigurationManager.AppSettings["MultiLanguageLang2"];
            string inputType = ConfigurationManager.AppSettings["InputLanguageType"].ToString();

            string fontFamily1 = lang1.Trim().Equals("Burmese") ? "Win Innwa" : "Microsoft YaHei";
            string fontFamily2 = lang2.Trim().Equals("Burmese") ? "Win Innwa" : "Microsoft YaHei";
            double fontSize1 = lang1.Trim().Equals("Burmese") ? 16 : 12;
            double fontSize2 = lang2.Trim().Equals("Burmese") ? 16 : 12;
            // As in AccountType, only the exact string "single" triggers the first-language
            // override.
            if (inputType == "single")
            {
                lang1 = uiLanguage;
                fontFamily1 = uiLanguage.Trim().Equals("Burmese") ? "Win Innwa" : "Microsoft YaHei";
                fontSize1 = uiLanguage.Trim().Equals("Burmese") ? 16 : 12;
            }

            DataTemplate tplKeyGroup = new DataTemplate();
            tplKeyGroup.DataType = typeof(Dormenia.Common.Entities.KeyGroup);

            FrameworkElementFactory stackPanelFactory = new FrameworkElementFactory(typeof(StackPanel));
            stackPanelFactory.Name = "myComboFactory";
            stackPanelFactory.SetValue(StackPanel.OrientationProperty, System.Windows.Controls.Orientation.Horizontal);

            FrameworkElementFactory fe1 = new FrameworkElementFactory(typeof(TextBlock));
            fe1.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding(firstFieldName));
            System.Windows.Media.FontFamily wpfFF1 = FontFamilyHelper.GetWpfFontFamily(fontFamily1);
            if (wpfFF1 != null) fe1.SetValue(TextBlock.FontFamilyProperty, wpfFF1);
            fe1.SetValue(TextBlock.FontSizeProperty, fontSize1);
            stackPanelFactory.AppendChild(fe1);

            if (inputType.ToLower().Trim().Equals("multi"))
            {
                FrameworkElementFactory fe2 = new FrameworkElementFactory(typeof(TextBlock));

                fe2.SetValue(TextBlock.TextProperty, "/");
                stackPanelFactory.AppendChild(fe2);

                FrameworkElementFactory fe3 = new FrameworkElementFactory(typeof(TextBlock));
                fe3.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding(secondFieldName));
                System.Windows.Media.FontFamily wpfFF3 = FontFamilyHelper.GetWpfFontFamily(fontFamily2);
                if (wpfFF3 != null) fe3.SetValue(TextBlock.FontFamilyProperty, wpfFF3);
                fe3.SetValue(TextBlock.FontSizeProperty, fontSize2);
                stackPanelFactory.AppendChild(fe3);
            }
            tplKeyGroup.VisualTree = stackPanelFactory;

            cbKeyGroup.ItemTemplate = tplKeyGroup;
        }

        /// <summary>
        /// List-box KeyGroup template. Unlike the other builders, language names are compared
        /// case-insensitively here, so "burmese" or "BURMESE" also selects the Burmese family and
        /// size 16.
        /// </summary>
        public static void ResetKeyGroupDisplay(ref System.Windows.Controls.ListBox listKeyGroup,
                                                  string firstFieldName = "NameLang1", string secondFieldName = "NameLang2")
        {
            string uiLanguage = ParameterSender.GetParameterValue("CurrentUILanguage").ToString();
            string lang1 = ConfigurationManager.AppSettings["MultiLanguageLang1"];
            string lang2 = ConfigurationManager.AppSettings["MultiLanguageLang2"];
            string inputType = ConfigurationManager.AppSettings["InputLanguageType"].ToString();

            string fontFamily1 = lang1.Trim().ToLower().Equals("burmese") ? "Win Innwa" : "Microsoft YaHei";
            string fontFamily2 = lang2.Trim().ToLower().Equals("burmese") ? "Win Innwa" : "Microsoft YaHei";
            double fontSize1 = lang1.Trim().ToLower().Equals("burmese") ? 16 : 12;
            double fontSize2 = lang2.Trim().ToLower().Equals("burmese") ? 16 : 12;
            // The single-mode test itself is still exact and case-sensitive.
            if (inputType == "single")
            {
                lang1 = uiLanguage;
                fontFamily1 = uiLanguage.Trim().ToLower().Equals("burmese") ? "Win Innwa" : "Microsoft YaHei";
                fontSize1 = uiLanguage.Trim().ToLower().Equals("burmese") ? 16 : 12;
            }

            DataTemplate tplKeyGroup = new DataTemplate();
            tplKeyGroup.DataType = typeof(Dormenia.Common.Entities.KeyGroup);

            FrameworkElementFactory stackPanelFactory = new FrameworkElementFactory(typeof(StackPanel));
            stackPanelFactory.Name = "myComboFactory";
            stackPanelFactory.SetValue(StackPanel.OrientationProperty, System.Windows.Controls.Orientation.Horizontal);

            FrameworkElementFactory fe1 = new FrameworkElementFactory(typeof(TextBlock));
            fe1.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding(firstFieldName));
            System.Windows.Media.FontFamily wpfFF1 = FontFamilyHelper.GetWpfFontFamily(fontFamily1);
            if (wpfFF1 != null) fe1.SetValue(TextBlock.FontFamilyProperty, wpfFF1);
            fe1.SetValue(TextBlock.FontSizeProperty, fontSize1);
            stackPanelFactory.AppendChild(fe1);

            if (inputType.ToLower().Trim().Equals("multi"))
            {
                FrameworkElementFactory fe2 = new FrameworkElementFactory(typeof(TextBlock));

                fe2.SetValue(TextBlock.TextProperty, "/");
                stackPanelFactory.AppendChild(fe2);

                FrameworkElementFactory fe3 = new FrameworkElementFactory(typeof(TextBlock));
                fe3.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding(secondFieldName));
                System.Windows.Media.FontFamily wpfFF3 = FontFamilyHelper.GetWpfFontFamily(fontFamily2);
                if (wpfFF3 != null) fe3.SetValue(TextBlock.FontFamilyProperty, wpfFF3);
                fe3.SetValue(TextBlock.FontSizeProperty, fontSize2);
                stackPanelFactory.AppendChild(fe3);
            }
            tplKeyGroup.VisualTree = stackPanelFactory;

            listKeyGroup.ItemTemplate = tplKeyGroup;
        }
        #endregion

        #region Get font parameter values : uiLanguage, inputType, lang1, lang2, fontFamily1, fontFamily2, fontSize1, fontSize2

        /// <summary>
        /// Returns only languages and mode. inputType is trimmed and lowercased, unlike in the
        /// font-returning overloads, so callers can compare it with "single" or "multi" directly.
        /// In single mode lang1 becomes the UI language and lang2 keeps the configured second
        /// language. An app setting that is missing makes its ToString call throw.
        /// </summary>
        public static void GetFontParamValues(out string uiLanguage, out string inputType, out string lang1, out string lang2)
        {
            uiLanguage = ParameterSender.GetParameterValue("CurrentUILanguage").ToString();
            inputType = ConfigurationManager.AppSettings["InputLanguageType"].ToString().Trim().ToLower();
            lang1 = ConfigurationManager.AppSettings["MultiLanguageLang1"].ToString().Trim();
            lang2 = ConfigurationManager.AppSettings["MultiLanguageLang2"].ToString().Trim();

            if (inputType == "single")
            {
                lang1 = uiLanguage;
            }
        }

        /// <summary>
        /// Uses the language stored under the application property instead of the UI-language
        /// parameter or config. When that property is absent, lang is empty, which is not
        /// "Burmese", so the default family at size 12 is returned.
        /// </summary>
        public static void GetFontParamValues(out string lang, out string _fontFamilyName, out double _fontSize)
        {
            lang = string.Empty;
            if (System.Windows.Application.Current.Properties["CalnobexCurrentLanguage"] != null)
            {
                lang = System.Windows.Application.Current.Properties["CalnobexCurrentLanguage"].ToString().Trim();
            }
            _fontFamilyName = lang.Equals("Burmese") ? "Win Innwa" : "Microsoft YaHei";
            _fontSize = lang.Trim().Equals("Burmese") ? 16 : 12;
        }


        /// <summary>
        /// Maps the two configured languages to family and size with an exact, case-sensitive
        /// "Burmese" match; it makes no UI-language or input-mode adjustment.
        /// </summary>
        public static void GetFontParamValues(out string lang1,out string lang2,out string _fontFamilyName1,out string _fontFamilyName2,out double _fontSize1,out double _fontSize2)
        {
            lang1 = ConfigurationManager.AppSettings["MultiLanguageLang1"].ToString().Trim();
            lang2 = ConfigurationManager.AppSettings["MultiLanguageLang2"].ToString().Trim();
            _fontFamilyName1 = lang1.Equals("Burmese") ? "Win Innwa" : "Microsoft YaHei";
            _fontFamilyName2 = lang2.Equals("Burmese") ? "Win Innwa" : "Microsoft YaHei";
            _fontSize1 = lang1.Equals("Burmese") ? 16 : 12;
            _fontSize2 = lang2.Equals("Burmese") ? 16 : 12;
        }

        /// <summary>
        /// Same mapping plus inputType, which is trimmed but keeps its case. Callers that need
        /// single-mode handling must apply it themselves.
        /// </summary>
        public static void GetFontParamValues(out string inputType, out string lang1, out string lang2, out string _fontFamilyName1, out string _fontFamilyName2, out double _fontSize1, out double _fontSize2)
        {
            inputType = ConfigurationManager.AppSettings["InputLanguageType"].ToString().Trim();
            lang1 = ConfigurationManager.AppSettings["MultiLanguageLang1"].ToString().Trim();
            lang2 = ConfigurationManager.AppSettings["MultiLanguageLang2"].ToString().Trim();
            _fontFamilyName1 = lang1.Equals("Burmese") ? "Win Innwa" : "Microsoft YaHei";
            _fontFamilyName2 = lang2.Equals("Burmese") ? "Win Innwa" : "Microsoft YaHei";
            _fontSize1 = lang1.Equals("Burmese") ? 16 : 12;
            _fontSize2 = lang2.Equals("Burmese") ? 16 : 12;
        }

        /// <summary>
        /// Full set of values used by the template and header builders. Font values are first
        /// derived from the configured languages. Then, when the trimmed inputType is exactly
        /// "single", lang1 and its family and size are replaced by those of the UI language.
        /// Example: Lang1 "Burmese", Lang2 "English", mode "single", UI language "English" gives
        /// lang1 "English" with the default family at 12, while lang2 stays "English" at 12.
        /// </summary>
        public static void GetFontParamValues(out string uiLanguage, out string inputType, out string lang1, out string lang2, out string _fontFamilyName1, out string _fontFamilyName2, out double _fontSize1, out double _fontSize2)
        {
            uiLanguage = ParameterSender.GetParameterValue("CurrentUILanguage").ToString();
            inputType = ConfigurationManager.AppSettings["InputLanguageType"].ToString().Trim();
            lang1 = ConfigurationManager.AppSettings["MultiLanguageLang1"].ToString().Trim();
            lang2 = ConfigurationManager.AppSettings["MultiLanguageLang2"].ToString().Trim();
            _fontFamilyName1 = lang1.Equals("Burmese") ? "Win Innwa" : "Microsoft YaHei";
            _fontFamilyName2 = lang2.Equals("Burmese") ? "Win Innwa" : "Microsoft YaHei";
            _fontSize1 = lang1.Equals("Burmese") ? 16 : 12;
            _fontSize2 = lang2.Equals("Burmese") ? 16 : 12;
            if (inputType == "single")
            {
                lang1 = uiLanguage;
                _fontFamilyName1 = uiLanguage.Trim().Equals("Burmese") ? "Win Innwa" : "Microsoft YaHei";
                _fontSize1 = uiLanguage.Trim().Equals("Burmese") ? 16 : 12;
            }
        }

        /// <summary>
        /// Returns only a family name. langType 1 selects the first configured language and any
        /// other value selects the second; single mode, in any casing, uses the UI language
        /// instead. Its fallback is the sans-serif family, the same one the single-language header
        /// setters below use, not the default family of the other overloads.
        /// </summary>
        public static void GetFontParamValues(out string _fontFamilyName, int langType = 1)
        {
            string uiLanguage = ParameterSender.GetParameterValue("CurrentUILanguage").ToString();
            string inputType = ConfigurationManager.AppSettings["InputLanguageType"].ToString().Trim();
            string lang1 = ConfigurationManager.AppSettings["MultiLanguageLang1"].ToString().Trim();
            string lang2 = ConfigurationManager.AppSettings["MultiLanguageLang2"].ToString().Trim();
            // Any langType other than 1, including 0 or a negative value, selects the second
            // language.
            string lang = langType == 1 ? lang1 : lang2;

            if (inputType.ToLower().Equals("single"))
            {
                lang = uiLanguage;
            }
            // The "Burmese" match is exact and case-sensitive.
            _fontFamilyName = lang.Equals("Burmese") ? "Win Innwa" : "Microsoft Sans Serif";
        }
        #endregion

        #region Set DataGrid (Column and Templatecoumn) or DetailView Column Header font family

        /// <summary>
        /// Finds the text column bound to bindingField and gives it a header in one language.
        /// langType 1 picks the first configured language and any other value the second. Returns
        /// true only when col is a DataGridTextColumn whose trimmed binding path equals
        /// bindingField, so a caller can try it on each column until one matches.
        /// </summary>
        public static bool SetDgTextColumnSingleHeader(DataGridColumn col, string bindingField, string headerMsgKey, int langType)
        {
            string uiLanguage, inputType, lang1, lang2, fontFamily1, fontFamily2;
            double fontSize1, fontSize2;

            FontFamilyHelper.GetFontParamValues(out uiLanguage, out inputType, out lang1, out lang2, out fontFamily1, out fontFamily2, out fontSize1, out fontSize2);

            // The result of Languages.HasBurmese decides between a plain string header and a
            // font-styled TextBlock header.
            bool hasBurmese = Languages.HasBurmese();
            string lang = langType == 1 ? lang1 : lang2;
            string fontFamily = langType == 1 ? fontFamily1 : fontFamily2;
            double fontSize = langType == 1 ? fontSize1 : fontSize2;

            // inputType keeps its configured case, so only exactly "single" triggers this
            // override. In that case fontFamily1 and fontSize1 already describe the UI language.
            if (inputType.Equals("single"))
            {
                lang = uiLanguage;
                fontFamily = fontFamily1;
                fontSize = fontSize1;
            }
            if (col is DataGridTextColumn)
            {
                // The column's binding is read as a Binding to get its Path; only the path is
                // trimmed before the comparison, not bindingField.
                string path = ((col as DataGridTextColumn).Binding as System.Windows.Data.Binding).Path.Path;
                if (!string.IsNullOrEmpty(path))
                {
                    if (path.Trim().Equals(bindingField))
                    {
                        if (!hasBurmese)
                        {
                            col.Header = Messages.GetMessageByKey(lang, headerMsgKey);
                        }
                        else
                        {
                            // 60 is the floor for MinWidth. The out value from the header builder
                            // replaces this initial value, and the comparison below raises short
                            // estimates back to 60: a 4-character header's 38 becomes 60, while a
                            // 10-character header keeps 80.
                            double minWidth = 60;
                            col.Header = FontFamilyHelper.GetColumnHeaderTextBlock(lang, headerMsgKey, fontFamily, fontSize, out minWidth);
                            // The cell text also gets the header's family and size, so column
                            // content renders in the same font. An unknown family leaves the cell
                            // font unchanged, but the size is still set.
                            System.Windows.Media.FontFamily wpfFF = FontFamilyHelper.GetWpfFontFamily(fontFamily);
                            if (wpfFF != null)
                            {
                                (col as DataGridTextColumn).FontFamily = wpfFF;
                            }
                            (col as DataGridTextColumn).FontSize = fontSize;
                            (col as DataGridTextColumn).MinWidth = minWidth < 60 ? 60 : minWidth;
                        }

                        // True means the header was set; cell font and width change only on the
                        // styled path.
                        return true;
                    }
                }
            }
            // Also reached when col is another column type, has an empty binding path, or is bound
            // to a different field.
            return false;
        }

        /// <summary>
        /// Single-language variant driven only by the current UI language; it ignores the
        /// configured languages and the input mode, and its fallback family is the sans-serif one.
        /// </summary>
        public static bool SetDgTextColumnSingleHeader(DataGridColumn col, string bindingField, string headerMsgKey)
        {
            string uiLanguage = ParameterSender.GetParameterValue("CurrentUILanguage").ToString();

            string fontFamily = uiLanguage.Equals("Burmese") ? "Win Innwa" : "Microsoft Sans Serif";
            double fontSize = uiLanguage.Equals("Burmese") ? 16 : 12;

            bool hasBurmese = Languages.HasBurmese();
            
            if (col is DataGridTextColumn)
            {
                string path = ((col as DataGridTextColumn).Binding as System.Windows.Data.Binding).Path.Path;
                if (!string.IsNullOrEmpty(path))
                {
                    if (path.Trim().Equals(bindingField))
                    {
                        if (!hasBurmese)
                        {
                            col.Header = Messages.GetMessageByKey(uiLanguage, headerMsgKey);
                        }
                        else
                        {
                            double minWidth = 60;
                            // The width estimate from the header text decides MinWidth, with the
                            // same floor of 60.
                            col.Header = FontFamilyHelper.GetColumnHeaderTextBlock(uiLanguage, headerMsgKey, fontFamily, fontSize, out minWidth);
                            System.Windows.Media.FontFamily wpfFF = FontFamilyHelper.GetWpfFontFamily(fontFamily);
                            if (wpfFF != null) (col as DataGridTextColumn).FontFamily = wpfFF;
                            (col as DataGridTextColumn).FontSize = fontSize;
                            (col as DataGridTextColumn).MinWidth = minWidth < 60 ? 60 : minWidth;
                        }

                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Gives the text column bound to bindingField a header in both configured languages. In
        /// single mode only lang1, which GetFontParamValues has already set to the UI language, is
        /// shown. Without the HasBurmese condition the dual header is a plain string joined with
        /// "/"; with it a StackPanel with a font per language is used. Unlike the single-header
        /// method, cell fonts are left as they are.
        /// </summary>
        public static bool SetDgTextColumnDualHeader(DataGridColumn col, string bindingField, string headerMsgKey)
        {
            string uiLanguage, inputType, lang1, lang2, fontFamily1, fontFamily2;
            double fontSize1, fontSize2;

            FontFamilyHelper.GetFontParamValues(out uiLanguage, out inputType, out lang1, out lang2, out fontFamily1, out fontFamily2, out fontSize1, out fontSize2);

            bool hasBurmese = Languages.HasBurmese();
            if (col is DataGridTextColumn)
            {
                string path = ((col as DataGridTextColumn).Binding as System.Windows.Data.Binding).Path.Path;
                if (!string.IsNullOrEmpty(path))
                {
                    if (path.Trim().Equals(bindingField))
                    {
                        if (!hasBurmese)
                        {
                            // inputType is trimmed but keeps its case, so this test needs exactly
                            // "single".
                            if (inputType.Equals("single"))
                            {
                                col.Header = Messages.GetMessageByKey(lang1, headerMsgKey);
                            }
                            else
                            {
                                col.Header = Messages.GetMessageByKey(lang1, headerMsgKey) + "/" + Messages.GetMessageByKey(lang2, headerMsgKey);
                            }
                        }
                        else
                        {
                            // In single mode minWidth is never reassigned, so MinWidth becomes
                            // exactly 100. In dual mode an estimate such as 87 for "Room/Zimmer"
                            // is raised to 100, while longer headers keep their estimate.
                            double minWidth = 100;
                            if (inputType.Equals("single"))
                            {
                                col.Header = Messages.GetMessageByKey(lang1, headerMsgKey);
                            }
                            else
                            {
                                col.Header = FontFamilyHelper.GetColumnHeaderStackPanel(lang1, lang2, headerMsgKey, fontFamily1, fontFamily2, fontSize1, fontSize2, out minWidth);
                            }
                            col.MinWidth = minWidth < 100 ? 100 : minWidth;
                        }

                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Template columns have no Binding, so the column is identified by its HeaderStringFormat,
        /// which must equal headerStringFormat after the column's value is trimmed. Uses the UI
        /// language only, with the sans-serif fallback family.
        /// </summary>
        public static bool SetDgTemplateColumnSingleHeader(DataGridColumn col, string headerStringFormat, string headerMsgKey)
        {
            string uiLanguage = ParameterSender.GetParameterValue("CurrentUILanguage").ToString();

            string fontFamily = uiLanguage.Equals("Burmese") ? "Win Innwa" : "Microsoft Sans Serif";
            double fontSize = uiLanguage.Equals("Burmese") ? 16 : 12;

            bool hasBurmese = Languages.HasBurmese();
            if (col is DataGridTemplateColumn)
            {
                string format = (col as DataGridTemplateColumn).HeaderStringFormat;
                if (!string.IsNullOrEmpty(format))
                {
                    if (format.Trim().Equals(headerStringFormat))
                    {
                        if (!hasBurmese)
                        {
                            col.Header = Messages.GetMessageByKey(uiLanguage, headerMsgKey);
                        }
                        else
                        {
                            // The header builder called here returns no width, so minWidth stays
                            // 60 and MinWidth is always set to 60.
                            double minWidth = 60;
                            col.Header = FontFamilyHelper.GetColumnHeaderTextBlock(uiLanguage, headerMsgKey, fontFamily, fontSize);
                            col.MinWidth = minWidth < 60 ? 60 : minWidth;
                        }

                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Template-column counterpart of SetDgTextColumnDualHeader; it is identical except that
        /// the column is matched on HeaderStringFormat.
        /// </summary>
        public static bool SetDgTemplateColumnDualHeader(DataGridColumn col, string headerStringFormat, string headerMsgKey)
        {
            string uiLanguage, inputType, lang1, lang2, fontFamily1, fontFamily2;
            double fontSize1, fontSize2;

            FontFamilyHelper.GetFontParamValues(out uiLanguage, out inputType, out lang1, out lang2, out fontFamily1, out fontFamily2, out fontSize1, out fontSize2);

            bool hasBurmese = Languages.HasBurmese();

            if (col is DataGridTemplateColumn)
            {
                string format = (col as DataGridTemplateColumn).HeaderStringFormat;
                if (!string.IsNullOrEmpty(format))
                {
                    if (format.Trim().Equals(headerStringFormat))
                    {
                        if (!hasBurmese)
                        {
                            if (inputType.Equals("single"))
                            {
                                col.Header = Messages.GetMessageByKey(lang1, headerMsgKey);
                            }
                            else
                            {
                                col.Header = Messages.GetMessageByKey(lang1, headerMsgKey) + "/" + Messages.GetMessageByKey(lang2, headerMsgKey);
                            }
                        }
                        else
                        {
                            double minWidth = 100;
                            if (inputType.Equals("single"))
                            {
                                col.Header = Messages.GetMessageByKey(lang1, headerMsgKey);
                            }
                            else
                            {
                                col.Header = FontFamilyHelper.GetColumnHeaderStackPanel(lang1, lang2, headerMsgKey, fontFamily1, fontFamily2, fontSize1, fontSize2, out minWidth);
                            }
                            // The same floor of 100 as the text-column version; in single mode
                            // MinWidth is exactly 100.
                            col.MinWidth = minWidth < 100 ? 100 : minWidth;
                        }

                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Sets the header of a GridViewColumn in a ListView details view. Any non-null column is
        /// updated, with no matching step, and false is returned only for a null column.
        /// </summary>
        public static bool SetDvColumnSingleHeader(GridViewColumn col, string headerMsgKey)
        {
            string uiLanguage = ParameterSender.GetParameterValue("CurrentUILanguage").ToString();

            string fontFamily = uiLanguage.Equals("Burmese") ? "Win Innwa" : "Microsoft Sans Serif";
            double fontSize = uiLanguage.Equals("Burmese") ? 16 : 12;

            bool hasBurmese = Languages.HasBurmese();

            if (col != null)
            {

                // Without the HasBurmese condition the header is a plain localised string and the
                // width is left alone.
                if (!hasBurmese)
                {
                    col.Header = Messages.GetMessageByKey(uiLanguage, headerMsgKey);
                }
                else
                {
                    double minWidth = 60;
                    col.Header = FontFamilyHelper.GetColumnHeaderTextBlock(uiLanguage, headerMsgKey, fontFamily, fontSize, out minWidth);
                    // GridViewColumn has Width but no MinWidth, so the estimate, raised to at
                    // least 60, becomes a fixed width; a header estimated at 38 gets width 60.
                    col.Width = minWidth < 60 ? 60 : minWidth;
                }

                return true;
            }
            else
                return false;
        }

        #endregion

    }
    
}
