/*
 * Same as Lang1Box, but for the MultiLanguageLang2 setting, filling tbLang2 and imgFlagLang2.
 * Grid_Loaded reads and lowercases the setting, then looks up the caption and the flag path with
 * that key.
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
    /// Interaction logic for Lang2Box.xaml
    /// </summary>
    public partial class Lang2Box : UserControl
    {
        public Lang2Box()
        {
            InitializeComponent();
        }

        public void Grid_Loaded()
        {
            string lang2 = ConfigurationManager.AppSettings["MultiLanguageLang2"];
            lang2 = lang2.ToLower();
            tbLang2.Text = Dormenia.Common.Messages.GetMessageByKey(lang2);
            imgFlagLang2.Source = null;
            string strFlagPath = Dormenia.Common.MutliLanguages.GetImagePath(lang2);
            // System.Uri(string) expects an absolute URI, so a relative path here throws
            // UriFormatException.
            imgFlagLang2.Source = new BitmapImage(new System.Uri(strFlagPath));
        }

     
    }
}
