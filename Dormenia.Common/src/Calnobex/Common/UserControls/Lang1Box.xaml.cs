/*
 * Shows the first configured language as a caption and a flag. Grid_Loaded reads the
 * MultiLanguageLang1 app setting and lowercases it, then uses that one key for the caption text
 * and for the flag image path. Call it only after the constructor has run InitializeComponent, so
 * that tbLang1 and imgFlagLang1 exist.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Dormenia.Common;
using System.Configuration;


namespace Calnobex.Common.UserControls
{
    /// <summary>
    /// Interaction logic for Lang1Box.xaml
    /// </summary>
    public partial class Lang1Box : UserControl
    {
        public Lang1Box()
        {
            InitializeComponent();
        }


        public void Grid_Loaded()
        {
            string lang1 = ConfigurationManager.AppSettings["MultiLanguageLang1"];
            // Both lookups below get the same lowercased key, whatever case the setting uses.
            lang1 = lang1.ToLower();
            tbLang1.Text = Dormenia.Common.Messages.GetMessageByKey(lang1);
            imgFlagLang1.Source = null;
            string strFlagPath = Dormenia.Common.MutliLanguages.GetImagePath(lang1);
            imgFlagLang1.Source = new BitmapImage(new System.Uri(strFlagPath));
        }
    }
}
