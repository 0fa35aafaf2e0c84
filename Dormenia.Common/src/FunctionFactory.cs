/*
 * Static helpers with no shared state, grouped by use. The first group turns raw values, including
 * null and DBNull, into strings, numbers, flags, dates or bytes with fallbacks. Other helpers
 * raise or rebuild BusinessException from numeric error indexes and write one command to a named
 * pipe on the local machine. The WPF helpers read the InputLanguageType app setting and, in
 * "single" mode, hide second-language controls (names containing 2, exact Lang1Box/Lang2Box
 * names), trim grid columns and cut DataGrid headers at their slash. The ListBox helpers reach
 * into each item's data template through GetListBoxItemChildControl, so the list must have
 * generated its item containers before they run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Resources;
using AppModule.NamedPipes;
using AppModule.InterProcessComm;
using System.Configuration;
using Calnobex.Common.UserControls;
using System.Reflection;

namespace Dormenia.Common
{
    /// <summary>
    /// Holds no fields, so each method works only on its arguments, the app settings, the open
    /// windows and the Messages lookup, and calls can come in any order.
    /// </summary>
    public class FunctionFactory
    {

        /// <summary>
        /// Convert null to an empty string, trimming the value otherwise.
        /// </summary>
        /// <returns>value out from database object casting</returns>
        public static string NullToEmpty(object o)
        {
            string retStr = String.Empty;
            if (o != null)
            {
                // Trim removes leading and trailing white space, so " 12 " becomes "12" and an
                // all-space value becomes empty; a DBNull value is not null here, but its ToString
                // is empty, so it also yields an empty string.
                retStr = o.ToString().Trim();
            }
            return retStr;
        }

        /// <summary>
        /// Convert null to an empty string and trim end space.
        /// </summary>
        /// <returns>value out from database object casting</returns>
        public static string NullToEmptyTrimEnd(object o)
        {
            string retStr = String.Empty;
            if (o != null)
            {
                // An empty char array makes TrimEnd strip trailing white space only, so "  ab  "
                // becomes "  ab" with its leading spaces kept.
                retStr = o.ToString().TrimEnd(new char[0]);
            }
            return retStr;
        }

        /// <summary>
        /// Convert DB Null to zero .
        /// <example>
        /// How to get int value from database:
        /// int returnInboundID = NullToZero(o).
        /// </example>
        /// </summary>
        /// <returns>value out from database object casting</returns>
        public static int NullToZero(object o)
        {
            int retInt = 0;
            // Both null and DBNull give 0; any other value must have text that int.Parse accepts,
            // so "42" gives 42 while "4.5" or an empty string throws FormatException.
            if (o != null && o != DBNull.Value)
            {
                retInt = int.Parse(o.ToString());
            }
            return retInt;
        }

        /// <summary>
        /// Convert DB Null to zero .
        /// <example>
        /// How to get double value from database:
        /// double returnValue = NullToDoubleZero(o).
        /// </example>
        /// </summary>
        /// <returns>value out from database object casting</returns>
        public static double NullToDoubleZero(object o)
        {
            double retDouble = 0;
            if (o != null && o != DBNull.Value)
            {
                // Parsing follows the current culture's number format, so "2.5" yields 2.5 where
                // the dot is the decimal separator; text that is not a number throws
                // FormatException.
                retDouble = double.Parse(o.ToString());
            }
            return retDouble;
        }

        /// <summary>
        /// Convert DB Null to false .
        /// <example>
        /// How to get false value from database:
        /// bool bompleted = NullToFalse(o).
        /// </example>
        /// </summary>
        /// <returns>value out from database object casting</returns>
        public static bool NullToFalse(object o)
        {
            bool ifReturn = false;
            if (o != null && o != DBNull.Value)
            {
                // TryParse accepts only "True" or "False" in any letter case, with surrounding
                // white space allowed; anything else, such as "1" or "yes", leaves the out value
                // false instead of throwing.
                bool.TryParse(o.ToString(), out ifReturn);
            }
            return ifReturn;
        }

        /// <summary>
        /// Convert Object value to DateTime, DateTime.MinValue when empty
        /// </summary>
        /// <returns>value out from database object casting</returns>
        public static DateTime NullToNow(object o)
        {
            DateTime retTime = DateTime.Now;            
            // Convert.ToString gives an empty string for both null and DBNull, so both of those
            // inputs return DateTime.MinValue below.
            String date = Convert.ToString(o);

            if (String.IsNullOrEmpty(date))
            {
                return DateTime.MinValue;
            }
            else
            {
                if (o != null)
                {
                    // Parsing uses the current culture's date format; text it cannot read, such as
                    // "abc", throws FormatException instead of falling back to a default.
                    retTime = DateTime.Parse(o.ToString());
                }
                return retTime;
            }            
        }

        /// <summary>
        /// Convert Object value to Byte array
        /// </summary>
        /// <returns>value out from database object casting</returns>
        public static byte[] NullToByteArr(object o)
        {
            byte[] retTim = null;
            // The text test lets DBNull through as null because its ToString is empty; any other
            // non-null value must already be a byte array, or the cast throws
            // InvalidCastException.
            if (o != null && !String.IsNullOrEmpty(o.ToString()))
            {
                retTim = (byte[])o;                
            }
            return retTim;            
        }

        /// <summary>
        /// Tranformat string to enum type
        /// </summary>
        /// <returns>generic</returns>
        public static T StringToEnum<T>(string value)
        {
            // The third argument makes the match case-insensitive, so "red" finds a member named
            // Red; an unknown name throws ArgumentException and a null value throws
            // ArgumentNullException.
            return (T)Enum.Parse(typeof(T), value, true);
        }
        
        /// <summary>
        /// Tranformat to BusinessException.
        /// </summary>
        public static void GetBusinessException(int errorIndex)
        {

            BusinessException business = new BusinessException();

            // Indexes 1 to 999 throw with the message looked up by that index. Above 999 the
            // message comes from the "DatabaseError" key but the index is still passed along, so
            // 1500 throws that message with 1500 attached. Zero and negative indexes return
            // without throwing.
            if (errorIndex > 0 && errorIndex <= 999)
            {
                throw business = new BusinessException(errorIndex, Messages.GetMessageByKey(errorIndex),null, errorIndex);
            } 
            if (errorIndex > 999)
                throw business = new BusinessException(errorIndex, Messages.GetMessageByKey("DatabaseError"), null, errorIndex);
        }

        /// <summary>
        /// create a business exception , IncidentID can be recorder, and pass to application layer
        /// </summary>
        public static BusinessException CreateBusinessException(BusinessException ex)
        {
            BusinessException business = new BusinessException();

            // Only indexes 1 through 999 are rebuilt with the looked-up message and the original
            // inner exception; any other index, such as 1500 or 0, returns the very object passed
            // in.
            if ((ex.ErrorIndex >= 1 && ex.ErrorIndex <= 999))
            {
                business = new BusinessException(ex.ErrorIndex, Messages.GetMessageByKey(ex.ErrorIndex), ex.InnerExcept);
            }
            else
            {
                business = ex;
            }

            return business;
        }

        /// <summary>
        /// Evaluate if can be a common enum.
        /// </summary>
        /// <returns>bool</returns>
        public static bool CanStringIsEnum<T>(string value)
        {
            // The == test is ordinal and case-sensitive, unlike StringToEnum, so "red" gives false
            // for a member Red that StringToEnum would accept; only names are checked, so "1" is
            // false too.
            foreach(string enumVal in Enum.GetNames(typeof(T)))
            {
                if (enumVal == value)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// transform Image to Byte.
        /// </summary>
        /// <returns>byte[]</returns>
        public static byte[] ImageToByte(object o)
        {
            byte[] retTim = null;

            // The cast throws InvalidCastException when o is not a System.Drawing.Image.
            System.Drawing.Image image = (System.Drawing.Image)o;
            
            MemoryStream ms = new MemoryStream();
            // The image is written in GIF format whatever format it was loaded from.
            image.Save(ms, System.Drawing.Imaging.ImageFormat.Gif);

            retTim = ms.GetBuffer();

            return retTim;
        }

        /// <summary>
        /// Send a command to the named pipe server on the local machine.
        /// </summary>
        /// <param name="commandText"></param>
        public static void SendCommandToConnect(string commandText)
        {
            string errorMessage = "";
            IInterProcessConnection clienthandler = null;
            // Any exception from connecting, writing or closing is caught here and not rethrown,
            // so the caller gets no sign of whether the command reached the server; no reply is
            // read either.
            try
            {
                // connect to Named pipe server on currrent machine.
                clienthandler = new ClientPipeConnection("dormenia-np-server", ".");
                // The server name "." stands for the local machine, so only a pipe server on the
                // same computer can receive the command.
                clienthandler.Connect();

                //Send Command to server
                clienthandler.Write(commandText);

                // end communication.
                clienthandler.Close();
            }
            catch (Exception ex)
            {
                clienthandler.Dispose();
                errorMessage = ex.Message;
            }
        }
        


        #region UI related (can not refactor to other project)

        /****************Multi Languange methods**************************************/
        public static void SetFormLanguageOrder(Grid formGrid)
        {
            // The indexer gives null for a key that is absent, and ToString on null throws
            // NullReferenceException, so InputLanguageType must be present in the configuration.
            string InputLanguageType = ConfigurationManager.AppSettings["InputLanguageType"].ToString();
            // Both keys stay 0 when a setting names neither English nor Chinese.
            int lang1 = 0;
            int lang2 = 0;
            string lang1Flag= null;
            string lang2Flag=null;
            string enFlag = "/Calnobex;component/Resources/Img_Entities/en_flag.gif";
            string zhFlag = "/Calnobex;component/Resources/Img_Entities/zh_flag.gif";

       
                
            // Only the value "multi" changes anything here; any other setting leaves the form
            // untouched.
            if (InputLanguageType == "multi")
            {
                string newLang1Value = ConfigurationManager.AppSettings["MultiLanguageLang1"].ToString();
                string newLang2Value = ConfigurationManager.AppSettings["MultiLanguageLang2"].ToString();
                // The match is exact and case-sensitive, so a setting of "english" maps to nothing
                // and lang1 stays 0.
                if (newLang1Value == "English")
                {
                    lang1 = 7005;
                    lang1Flag = enFlag;
                }
                else if (newLang1Value == "Chinese")
                {
                    lang1 = 7006;
                    lang1Flag = zhFlag;
                }
                if (newLang2Value == "English")
                {
                    lang2 = 7005;
                    lang2Flag = enFlag;
                }
                else if (newLang2Value == "Chinese")
                {
                    lang2 = 7006;
                    lang2Flag = zhFlag;
                }
                Globals globalForm = new Globals();
                List<Label> listRes = globalForm.GetChildObjects<Label>(formGrid, formGrid.Name);
                if (listRes.Count > 0)
                {
                    foreach (var item in listRes)
                    {
                        // Only labels named lbLang1 and lbLang2 get text. With MultiLanguageLang1
                        // set to Chinese and MultiLanguageLang2 set to English, lbLang1 shows the
                        // message for key 7006 and lbLang2 the one for key 7005.
                        if (item.Name == "lbLang1")
                        {
                            item.Content = Messages.GetMessageByKey(lang1);
                        }
                        else if (item.Name == "lbLang2")
                        {
                            item.Content = Messages.GetMessageByKey(lang2);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// In "single" mode, drops the last column definition of formGrid so the second-language
        /// column disappears from the layout.
        /// </summary>
        public static void SetInterfaceRemoveLang2Col(Grid grid, Grid formGrid)
        {
            string InputLanguageType = ConfigurationManager.AppSettings["InputLanguageType"].ToString();
            if (InputLanguageType == "single")
            {
                
                Globals globalControl = new Globals();
                // The guard needs at least one row and three or more columns, so a grid with three
                // columns keeps two. A four-column grid called twice loses two columns. WPF lays
                // out children whose Grid.Column now points past the end in the last remaining
                // column.
                if (formGrid != null && formGrid.RowDefinitions.Count > 0 && formGrid.ColumnDefinitions.Count > 2)
                {
                    ColumnDefinition columnIndx = formGrid.ColumnDefinitions[formGrid.ColumnDefinitions.Count - 1];
                    formGrid.ColumnDefinitions.Remove(columnIndx);
                }
                
            }
        }

        /// <summary>
        /// Differs from SetInterfaceLanguage in that it keeps the itemName2 text block visible,
        /// also hides boxes named lang11Box and lang21Box, and changes no row or column of
        /// formGrid.
        /// </summary>
        public static void SetInterfaceRemoveLang2Fields(Grid grid, Grid formGrid)
        {
            //NOTE:Remove all the fields that should not be displayed.
            string InputLanguageType = ConfigurationManager.AppSettings["InputLanguageType"].ToString();
            if (InputLanguageType == "single")
            {
                Globals globalControl = new Globals();
                List<TextBox> listTxtBox = globalControl.GetChildObjects<TextBox>(grid, grid.Name);
                //NOTE:FIRST delete the textbox,then delete the title.It's difficult to see the the textbox has a title.The logic that label name's name equal to the textbox number must be respected.
                foreach (var txtBox in listTxtBox)
                {
                    // The only test is whether the name contains the digit 2 anywhere, so both
                    // txtName2 and a name such as txt2Count are hidden. Hidden keeps the box's
                    // layout space, unlike Collapsed.
                    if (txtBox.Name.Contains('2'))
                    {
                        txtBox.Visibility = Visibility.Hidden;
                    }
                }
                List<TextBlock> listLbName = globalControl.GetChildObjects<TextBlock>(grid, grid.Name);
                foreach (var lbName in listLbName)
                {
                    // The empty branch exempts itemName2, so it stays visible, while every other
                    // text block whose name contains 2 is hidden.
                    if (lbName.Name.Equals("itemName2"))
                    {

                    }
                    else if (lbName.Name.Contains('2'))
                    {
                        lbName.Visibility = Visibility.Hidden;
                    }
                }
                List<Lang1Box> listTxtBox2 = globalControl.GetChildObjects<Lang1Box>(grid, grid.Name);
                foreach (var txtBox2 in listTxtBox2)
                {
                    // Lang1Box and Lang2Box controls are hidden only by these exact names; the
                    // digit-2 rule used above does not apply to them.
                    if (txtBox2.Name.Equals("lang1Box")||txtBox2.Name.Equals("lang2Box")||txtBox2.Name.Equals("lang11Box")||txtBox2.Name.Equals("lang21Box"))
                    {
                        txtBox2.Visibility = Visibility.Hidden;
                    }
                }
                List<Lang2Box> listTxtBox3 = globalControl.GetChildObjects<Lang2Box>(grid, grid.Name);
                foreach (var txtBox3 in listTxtBox3)
                {
                    if (txtBox3.Name.Equals("lang1Box") || txtBox3.Name.Equals("lang2Box") || txtBox3.Name.Equals("lang11Box") || txtBox3.Name.Equals("lang21Box"))
                    {
                        txtBox3.Visibility = Visibility.Hidden;
                    }
                }

                List<DataGrid> listData = globalControl.GetChildObjects<DataGrid>(grid, grid.Name);
                if (listData.Count > 0)
                {
                    // Only the first DataGrid found is trimmed here, while
                    // RemoveDatagridLang2Columns goes through every DataGrid.
                    var columns = listData[0].Columns;
                    int count = columns.Count;
                    // Walking from the last index down keeps the lower indexes valid after a
                    // Remove. With columns A, B (format "2") and C, the loop visits C, removes B,
                    // then visits A without skipping any column.
                    for (int i = count - 1; i >= 0; i--)
                    {
                        // A HeaderStringFormat of exactly "2" marks a second-language column,
                        // which is removed outright rather than renamed.
                        if (!string.IsNullOrEmpty(columns[i].HeaderStringFormat) && columns[i].HeaderStringFormat.Equals("2"))
                        {
                            listData[0].Columns.Remove(columns[i]);
                            continue;
                        }
                        if (columns[i].Header != null)
                        {
                            // Other headers keep only the text before the first slash, so
                            // "Name/Nom" becomes "Name"; the header is replaced by that string
                            // even if it was another kind of object.
                            if (columns[i].Header.ToString().Contains("/"))
                            {
                                int flag = columns[i].Header.ToString().IndexOf("/");
                                columns[i].Header = columns[i].Header.ToString().Substring(0, flag);
                            }
                        }


                    }
                }
            }
           
        }


        /// <summary>
        /// Like SetInterfaceRemoveLang2Fields, but it hides every text block whose name contains 2
        /// and matches only lang1Box and lang2Box. It also removes formGrid's last column and may
        /// shrink its first row.
        /// </summary>
        public static void SetInterfaceLanguage(Grid grid, Grid formGrid)
        {
            //NOTE:Remove all the fields that should not be displayed.
            string InputLanguageType = ConfigurationManager.AppSettings["InputLanguageType"].ToString();
            if (InputLanguageType == "single")
            {
                Globals globalControl = new Globals();
                List<TextBox> listTxtBox = globalControl.GetChildObjects<TextBox>(grid, grid.Name);
                //NOTE:FIRST delete the textbox,then delete the title.It's difficult to see the the textbox has a title.The logic that label name's name equal to the textbox number must be respected.
                foreach (var txtBox in listTxtBox)
                {
                    if (txtBox.Name.Contains('2'))
                    {
                        txtBox.Visibility = Visibility.Hidden;
                    }
                }
                List<TextBlock> listLbName = globalControl.GetChildObjects<TextBlock>(grid, grid.Name);
                foreach (var lbName in listLbName)
                {
                    if (lbName.Name.Contains('2'))
                    {
                        lbName.Visibility = Visibility.Hidden;
                    }
                }
                // Becomes true only when some Lang1Box or Lang2Box named lang1Box or lang2Box is
                // found, and decides below whether formGrid's first row keeps its height.
                bool bNeedLanguageCheckBoxes = false;
                List<Lang1Box> listTxtBox2 = globalControl.GetChildObjects<Lang1Box>(grid, grid.Name);
                foreach (var txtBox2 in listTxtBox2)
                {
                    if (txtBox2.Name.Equals("lang1Box") || txtBox2.Name.Equals("lang2Box"))
                    {
                        bNeedLanguageCheckBoxes = true;
                        txtBox2.Visibility = Visibility.Hidden;
                    }
                }
                List<Lang2Box> listTxtBox3 = globalControl.GetChildObjects<Lang2Box>(grid, grid.Name);
                foreach (var txtBox3 in listTxtBox3)
                {
                    if (txtBox3.Name.Equals("lang1Box") || txtBox3.Name.Equals("lang2Box"))
                    {
                        bNeedLanguageCheckBoxes = true;
                        txtBox3.Visibility = Visibility.Hidden;
                    }
                }
                // Same guard as SetInterfaceRemoveLang2Col: at least one row and more than two
                // columns.
                if (formGrid != null && formGrid.RowDefinitions.Count > 0 && formGrid.ColumnDefinitions.Count > 2)
                {
                    ColumnDefinition columnIndx = formGrid.ColumnDefinitions[formGrid.ColumnDefinitions.Count - 1];
                    formGrid.ColumnDefinitions.Remove(columnIndx);

                    // With no language boxes, the first row is set to zero height rather than
                    // removed, so the row indexes of other children stay valid. A form without
                    // lang1Box or lang2Box loses its last column and its top row collapses to
                    // nothing.
                    if (!bNeedLanguageCheckBoxes)
                    {
                        RowDefinition row = formGrid.RowDefinitions[0];
                        row.Height = new GridLength(0);
                    }
                }
                List<DataGrid> listData = globalControl.GetChildObjects<DataGrid>(grid, grid.Name);
                if (listData.Count > 0)
                {
                    // Same first-DataGrid trimming as in SetInterfaceRemoveLang2Fields: columns
                    // formatted "2" go, and other headers are cut at their first slash.
                    var columns = listData[0].Columns;
                    int count = columns.Count;
                    for (int i = count - 1; i >= 0; i--)
                    {
                        if (!string.IsNullOrEmpty(columns[i].HeaderStringFormat) && columns[i].HeaderStringFormat.Equals("2"))
                        {
                            listData[0].Columns.Remove(columns[i]);
                            continue;
                        }
                        if (columns[i].Header != null)
                        {
                            if (columns[i].Header.ToString().Contains("/"))
                            {
                                int flag = columns[i].Header.ToString().IndexOf("/");
                                columns[i].Header = columns[i].Header.ToString().Substring(0, flag);
                            }
                        }
                        
                            
                    }
                }
            }
        }

        /// <summary>
        /// Applies the column trimming to every DataGrid under grid rather than just the first.
        /// Headers without a slash that are StackPanels are also reduced.
        /// </summary>
        public static void RemoveDatagridLang2Columns(Grid grid)
        {
            Globals globalControl = new Globals();
            string InputLanguageType = ConfigurationManager.AppSettings["InputLanguageType"].ToString();
            if (InputLanguageType == "single")
            {
                List<DataGrid> listData = globalControl.GetChildObjects<DataGrid>(grid, grid.Name);
                if (listData.Count > 0)
                {
                    for (int i = 0; i < listData.Count; i++)
                    {
                        var columns = listData[i].Columns;
                        int count = columns.Count;
                        // Counting down keeps the indexes of columns not yet visited unchanged
                        // after a removal.
                        for (int j = count - 1; j >= 0; j--)
                        {
                            if (!string.IsNullOrEmpty(columns[j].HeaderStringFormat) && columns[j].HeaderStringFormat.Equals("2"))
                            {
                                listData[i].Columns.Remove(columns[j]);
                                continue;
                            }
                            if (columns[j].Header != null)
                            {
                                if (columns[j].Header.ToString().Contains("/"))
                                {
                                    int flag = columns[j].Header.ToString().IndexOf("/");
                                    columns[j].Header = columns[j].Header.ToString().Substring(0, flag);
                                }
                                else
                                {
                                    object o = columns[j].Header;
                                    // A StackPanel header with exactly three children keeps only
                                    // its first; panels with any other child count are left
                                    // unchanged.
                                    if (o is StackPanel)
                                    {
                                        StackPanel p = (StackPanel)o;
                                        if (p.Children.Count == 3)
                                        {
                                            // Removing index 2 and then index 1 turns children at
                                            // positions 0, 1 and 2 into just the one at position
                                            // 0.
                                            p.Children.RemoveAt(2);
                                            p.Children.RemoveAt(1);
                                            columns[j].Header = p;
                                        }
                                        
                                    }
                                }
                            }


                        }
                    }
                }
            }
        }



        /// <summary>
        /// In "single" mode, hides second-language text blocks and language boxes, then narrows a
        /// column in the template grids named controlName. In any other mode, re-runs Grid_Loaded
        /// on the language boxes of each list item.
        /// </summary>
        public static void SetSummaryInterfaceLanguage(Grid grid, string controlName)
        {
            //NOTE:Remove all the fields that should not be displayed.
            string InputLanguageType = ConfigurationManager.AppSettings["InputLanguageType"].ToString();
            if (InputLanguageType == "single")
            {
                Globals globalControl = new Globals();
                List<TextBlock> listLbName = globalControl.GetChildObjects<TextBlock>(grid, grid.Name);
                foreach (var lbName in listLbName)
                {
                    if (lbName.Name.Contains('2'))
                    {
                        lbName.Visibility = Visibility.Hidden;
                    }
                }

                List<ListBox> listListBox = globalControl.GetChildObjects<ListBox>(grid, grid.Name);
                if (listListBox.Count > 0)
                {
                    for (int j = 0; j < listListBox[0].Items.Count; j++)
                    {

                        // GetListBoxItemChildControl asks the ItemContainerGenerator for the
                        // item's container, which is null for items not generated yet, so this
                        // loop relies on the list having rendered all its items.
                        Grid grid1 = GetListBoxItemChildControl<Grid>(listListBox[0], j, controlName);

                        bool bNeedLanguageCheckBoxes = false;
                        // The search root is the outer grid, not grid1, so the same boxes are
                        // found and hidden again on every item pass.
                        List<Lang1Box> listTxtBox2 = globalControl.GetChildObjects<Lang1Box>(grid, grid.Name);
                        foreach (var txtBox2 in listTxtBox2)
                        {
                            if (txtBox2.Name.Equals("lang1Box") || txtBox2.Name.Equals("lang2Box"))
                            {
                                bNeedLanguageCheckBoxes = true;
                                txtBox2.Visibility = Visibility.Hidden;
                            }
                        }
                        List<Lang2Box> listTxtBox3 = globalControl.GetChildObjects<Lang2Box>(grid, grid.Name);
                        foreach (var txtBox3 in listTxtBox3)
                        {
                            if (txtBox3.Name.Equals("lang1Box") || txtBox3.Name.Equals("lang2Box"))
                            {
                                bNeedLanguageCheckBoxes = true;
                                txtBox3.Visibility = Visibility.Hidden;
                            }
                        }

                        // Column index 3 is given zero width but kept in the collection, so the
                        // template's other column indexes stay valid; a grid1 with three or fewer
                        // columns is left as it is.
                        if (grid1.ColumnDefinitions.Count > 3)
                        {

                            ColumnDefinition c = grid1.ColumnDefinitions[3];
                            RowDefinition r = grid1.RowDefinitions[0];
                            c.Width = new GridLength(0);
                        }
                    }
                }
                else
                {
                    // When no ListBox exists, every Grid under the outer grid whose Name equals
                    // controlName is treated instead.
                    List<Grid> grids = globalControl.GetChildObjects<Grid>(grid, grid.Name);
                    for (int i = 0; i < grids.Count; i++)
                    {
                        if (grids[i].Name == controlName)
                        {
                            Grid grid1 = grids[i];

                            bool bNeedLanguageCheckBoxes = false;
                            List<Lang1Box> listTxtBox2 = globalControl.GetChildObjects<Lang1Box>(grid, grid.Name);
                            foreach (var txtBox2 in listTxtBox2)
                            {
                                if (txtBox2.Name.Equals("lang1Box") || txtBox2.Name.Equals("lang2Box"))
                                {
                                    bNeedLanguageCheckBoxes = true;
                                    txtBox2.Visibility = Visibility.Hidden;
                                }
                            }
                            List<Lang2Box> listTxtBox3 = globalControl.GetChildObjects<Lang2Box>(grid, grid.Name);
                            foreach (var txtBox3 in listTxtBox3)
                            {
                                if (txtBox3.Name.Equals("lang1Box") || txtBox3.Name.Equals("lang2Box"))
                                {
                                    bNeedLanguageCheckBoxes = true;
                                    txtBox3.Visibility = Visibility.Hidden;
                                }
                            }

                            // Unlike the list branch, the last column is zeroed and then removed
                            // here, so a grid with five columns drops index 4 and keeps four.
                            if (grid1.ColumnDefinitions.Count > 3)
                            {
                                ColumnDefinition columnIndx = grid1.ColumnDefinitions[grid1.ColumnDefinitions.Count - 1];
                                RowDefinition r = grid1.RowDefinitions[0];
                                columnIndx.Width = new GridLength(0);
                                grid1.ColumnDefinitions.Remove(columnIndx);

                            }
                        }
                    }
                }
            }
            else
            {
                //in case of dual language, reload the language boxes of each item.
                Globals globalControl = new Globals();
        
                // For each list item, the controls named lang1Box and lang2Box are looked up in
                // its template; FindName returns null when a template lacks them, and the null
                // checks then skip the call.
                List<ListBox> listListBox = globalControl.GetChildObjects<ListBox>(grid, grid.Name);
                if (listListBox.Count > 0)
                {
                    for (int j = 0; j < listListBox[0].Items.Count; j++)
                    {
                       
                        Lang1Box lang1Box = GetListBoxItemChildControl<Lang1Box>(listListBox[0], j, "lang1Box");
                        if(lang1Box!=null)
                            lang1Box.Grid_Loaded();

                        Lang2Box lang2Box = GetListBoxItemChildControl<Lang2Box>(listListBox[0], j, "lang2Box");
                        if (lang2Box != null)
                            lang2Box.Grid_Loaded();

                    }

                }
                
            }
        }


        /// <summary>
        /// Maps the index to its generated ListBoxItem, takes the ContentPresenter below it and
        /// resolves controlName in that presenter's data template name scope, not the window's. A
        /// control of another type makes the cast throw InvalidCastException, while a name absent
        /// from the template gives null for a reference type.
        /// </summary>
        public static T GetListBoxItemChildControl<T>(ListBox lb, int selectedIndex, string controlName)
        {
            Globals globalControl = new Globals();
            ListBoxItem item = (ListBoxItem)lb.ItemContainerGenerator.ContainerFromIndex(selectedIndex);
            ContentPresenter presenter = globalControl.FindVisualChild<ContentPresenter>(item);
            DataTemplate dataTemplate = presenter.ContentTemplate;
            return (T)dataTemplate.FindName(controlName, presenter);
        }

        /// <summary>
        /// Flips each item's expander on its own, so items that are expanded, collapsed and
        /// expanded end up collapsed, expanded and collapsed rather than all in one state.
        /// </summary>
        public static void SummaryToggleExpandAllExpanders(Grid grid, string controlName)
        {
            Globals globalControl = new Globals();
            List<ListBox> listListBox = globalControl.GetChildObjects<ListBox>(grid, grid.Name);
            if (listListBox.Count > 0)
            {
                for (int j = 0; j < listListBox[0].Items.Count; j++)
                {
                    Expander ex = GetListBoxItemChildControl<Expander>(listListBox[0], j, controlName);
                    if (ex.IsExpanded)
                    {
                        ex.IsExpanded = false;
                    }
                    else
                    {
                        ex.IsExpanded = true;
                    }
                }
            }
        }

        public static void ExpandFirstExpanders(Grid grid, string controlName)
        {
            Globals globalControl = new Globals();
            List<ListBox> listListBox = globalControl.GetChildObjects<ListBox>(grid, grid.Name);
            if (listListBox.Count > 0)
            {
                for (int j = 0; j < listListBox[0].Items.Count; j++)
                {
                    Expander ex = GetListBoxItemChildControl<Expander>(listListBox[0], j, controlName);
                    // Leaves only the expander of item 0 open; with three items, item 0 expands
                    // and items 1 and 2 collapse whatever their state was.
                    if (j == 0) ex.IsExpanded = true; else ex.IsExpanded = false ;                 
                }
            }
        }

        /// <summary>
        /// Search the items of type T in our list box and return the row index of the one whose ID matches, -1 if none
        /// </summary>
        public static int GetRowIndexInListBox<T>(Grid grid, int id)
        {
            Globals globalControl = new Globals();
            List<ListBox> listListBox = globalControl.GetChildObjects<ListBox>(grid, grid.Name);
            if (listListBox.Count > 0)
            {
                for (int j = 0; j < listListBox[0].Items.Count; j++)
                {
                    // Every item is cast to T, so an item of another type throws
                    // InvalidCastException.
                    T itm = (T)listListBox[0].Items[j];
                    if (itm != null)
                    {
                        int itemId = -1;
                        // ID is found by reflection on the item's runtime type. An item without an
                        // ID property keeps -1, and Convert.ToInt32 turns a null ID into 0.
                        PropertyInfo pinfo = itm.GetType().GetProperty("ID");
                        if(pinfo!=null)
                            itemId = Convert.ToInt32(pinfo.GetValue(itm, null));
                        // The first match wins, so for id 7 and item IDs 3, 7, 7 the result is 1.
                        // A search for -1 also matches the first item that has no ID property.
                        if (itemId == id) return j;

                    }
                    
                }
            }

            return -1;
        }

        public static void SummaryExpandAllExpanders(Grid grid, string controlName)
        {
            Globals globalControl = new Globals();
            List<ListBox> listListBox = globalControl.GetChildObjects<ListBox>(grid, grid.Name);
            if (listListBox.Count > 0)
            {
                for (int j = 0; j < listListBox[0].Items.Count; j++)
                {
                    Expander ex = GetListBoxItemChildControl<Expander>(listListBox[0], j, controlName);
                    // Opens every item's expander whatever its current state.
                    ex.IsExpanded = true; ;
                }
            }
        }

        public static void SummaryCollapseAllExpanders(Grid grid, string controlName)
        {
            Globals globalControl = new Globals();
            List<ListBox> listListBox = globalControl.GetChildObjects<ListBox>(grid, grid.Name);
            if (listListBox.Count > 0)
            {
                for (int j = 0; j < listListBox[0].Items.Count; j++)
                {
                    Expander ex = GetListBoxItemChildControl<Expander>(listListBox[0], j, controlName);
                    // Closes every item's expander whatever its current state.
                    ex.IsExpanded = false;
                }
            }
        }

        /// <summary>
        /// Enumerate/Count expanders in the deck of summary Expander dialog window
        /// </summary>
        public static void EnumerateExpanders(Grid grid, string controlName, int needAddCount)
        {
            Globals globalControl = new Globals();
            List<ListBox> listListBox = globalControl.GetChildObjects<ListBox>(grid, grid.Name);
            if (listListBox.Count > 0)
            {
                // The counter is shown when there is more than one item, or when more than one is
                // expected in total; otherwise each item's borderItemName border is hidden.
                if (listListBox[0].Items.Count > 1 || needAddCount > 1)
                {
                    //show 
                    
                    for (int j = 0; j < listListBox[0].Items.Count; j++)
                    {
                        Border bord = GetListBoxItemChildControl<Border>(listListBox[0], j, "borderItemName");
                        if (bord != null)
                        {
                            if (bord.Visibility != Visibility.Visible)
                                bord.Visibility = Visibility.Visible;
                            // Numbers the items so the last one reads needAddCount. With
                            // needAddCount 5 and 3 items, items 0, 1 and 2 read "3 / 5", "4 / 5"
                            // and "5 / 5".
                            TextBlock itemName = GetListBoxItemChildControl<TextBlock>(listListBox[0], j, "itemName");
                            if (itemName!=null) 
                                itemName.Text = (needAddCount - listListBox[0].Items.Count + j + 1).ToString() + " / " + needAddCount;
                        }
                    }
                }
                else
                {
                    //hide
                    
                    for (int j = 0; j < listListBox[0].Items.Count; j++)
                    {
                        Border bord = GetListBoxItemChildControl<Border>(listListBox[0], j, "borderItemName");
                        if (bord != null)
                        {
                            if (bord.Visibility == Visibility.Visible) 
                                bord.Visibility = Visibility.Hidden;
                        }
                    }
                }
            }
        }

        /*
        * this is used for enumerate the tab on the controls that have tabcontrol
        */
        public static void EnumerateFormObjects(Grid grid, string controlName, int EnumNumber, int startCounter, int objectAddCount, string action)
        {
            Globals globalControl = new Globals();
            List<DataGrid> listData = globalControl.GetChildObjects<DataGrid>(grid, grid.Name);
            // Indexing [0] throws ArgumentOutOfRangeException when grid contains no DataGrid or no
            // Grid, so both must be present before this is called.
            DataGrid dataGrid = listData[0];

            List<Grid> listGrid = globalControl.GetChildObjects<Grid>(grid, grid.Name);
            Grid formGrid = listGrid[0];

            Border itemBorder = null;
            Border itemBorder2 = null;
            TextBlock itemName = null;
            TextBlock itemName2 = null;


            // Only the first border named borderItemName and the first text block named itemName
            // are used, plus borderItemName2 and itemName2 when EnumNumber is 2.
            List<Border> listBorder = globalControl.GetChildObjects<Border>(grid, grid.Name);
            List<TextBlock> listTextBlock = globalControl.GetChildObjects<TextBlock>(grid, grid.Name);
            foreach (Border bord in listBorder)
            {
                if (bord.Name.Equals("borderItemName"))
                {
                    itemBorder = bord;
                    break;
                }
            }
            foreach (TextBlock tb in listTextBlock)
            {
                if (tb.Name.Equals("itemName"))
                {
                    itemName = tb;
                    break;
                }
            }
            if (EnumNumber == 2)
            {
                foreach (Border bord in listBorder)
                {
                    if (bord.Name.Equals("borderItemName2"))
                    {
                        itemBorder2 = bord;
                        break;
                    }
                }
                foreach (TextBlock tb in listTextBlock)
                {
                    if (tb.Name.Equals("itemName2"))
                    {
                        itemName2 = tb;
                        break;
                    }
                }
            }


            // action selects the mode. Strings other than "update" and "clear" change nothing
            // after the lookups above.
            if (action == "update")
            {
                if (objectAddCount > 1)
                {
                    // A startCounter of -1 means it comes from the selected row. SelectedIndex 2
                    // gives 3, and with objectAddCount 4 the text reads "3 / 4"; with no
                    // selection, SelectedIndex -1 gives 0.
                    if (startCounter == -1)
                        startCounter = dataGrid.SelectedIndex + 1;

                    if (itemBorder != null)
                    {
                        itemBorder.Visibility = Visibility.Visible;
                        itemName.Text = startCounter + " / " + objectAddCount.ToString();
                    }
                    if (EnumNumber == 2)
                    {
                        if (itemBorder2 != null)
                        {

                            itemBorder2.Visibility = Visibility.Visible;
                            itemName2.Text = startCounter + " / " + objectAddCount.ToString();
                        }
                    }
                }
                else
                {
                    // An objectAddCount of 1 or less means there is no series to count, so the
                    // counter borders are hidden.
                    if (itemBorder != null)
                    {
                        itemBorder.Visibility = Visibility.Hidden;

                    }
                    if (EnumNumber == 2)
                    {
                        if (itemBorder2 != null)
                        {
                            itemBorder2.Visibility = Visibility.Hidden;
                        }
                    }
                }
            }
            else if (action == "clear")
            {
                // In "clear" mode, an empty DataGrid leaves the counters as they are.
                if (dataGrid.Items.Count != 0)
                {
                    if (objectAddCount > 1)
                    {
                        // Here -1 means the next position after the existing rows, so 2 rows with
                        // objectAddCount 4 give "3 / 4".
                        if (startCounter == -1)
                            startCounter = dataGrid.Items.Count + 1;            

                        // Once the rows reach objectAddCount, such as 4 of 4, the counters are
                        // hidden instead of updated. This branch never makes a hidden border
                        // visible again.
                        if (dataGrid.Items.Count < objectAddCount)
                        {

                            if (itemBorder != null)
                            {
                                if (itemName != null)
                                    itemName.Text = startCounter + " / " + objectAddCount.ToString();
                            }
                            if (EnumNumber == 2)
                            {
                                if (itemBorder2 != null)
                                {
                                    if (itemName2 != null)
                                        itemName2.Text = startCounter + " / " + objectAddCount.ToString();
                                }
                            }
                        }
                        else
                        {

                            if (itemBorder != null)
                                itemBorder.Visibility = Visibility.Hidden;
                            if (EnumNumber == 2)
                            {
                                if (itemBorder2 != null)
                                {
                                    itemBorder2.Visibility = Visibility.Hidden;
                                }
                            }
                        }
                    }
                }
            }
        }

        /*
        * this is for the decision radio button group, recount the decision key point, default is 2
        */
        public static void ResetDecisionRadioButtons(Grid grid)
        {
            Globals globalControl = new Globals();
            List<RadioButton> listRB = globalControl.GetChildObjects<RadioButton>(grid, grid.Name);
            if (listRB.Count > 0)
            {
                for (int i = 0; i < listRB.Count; i++)
                {
                    // Tag is compared as text, so a Tag of "2" or the integer 2 checks the button
                    // and every other button is unchecked. Every radio button must have a Tag, or
                    // ToString on null throws.
                    if (listRB[i].Tag.ToString() == "2")
                        listRB[i].IsChecked = true;
                    else
                        listRB[i].IsChecked = false;
                }
            }
        }

        //##transform to hex strings
        public static string ToHexString(byte[] bytes)
        {
            string retString = string.Empty;
            if (bytes != null)
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < bytes.Length; i++)
                {
                    // Each byte becomes two uppercase hex digits and a space, trailing space
                    // included, so bytes 0x0A and 0xFF give "0A FF ". A null or empty array gives
                    // an empty string.
                    sb.Append(bytes[i].ToString("X2") + " ");
                }
                retString = sb.ToString();
            }


            return retString;
        }

        public static bool IsByteArrayEqual(byte[] source, byte[] destination)
        {
            bool isEqual = true;
            // Both arrays must be non-null. Different lengths give false at once, and equal
            // lengths are compared through their hex text, so {1,2} and {1,3} give "01 02 " and
            // "01 03 " and return false.
            if (source.Length == destination.Length)
            {
                string sourceStr = ToHexString(source);
                string destinationStr = ToHexString(destination);
                isEqual = (sourceStr == destinationStr);
            }
            else
            {
                isEqual = false;
            }

            return isEqual;
        }

        public static T FindSpecificWindow<T>()
        {
             // Application.Current.Windows must be read on the thread that owns the application,
             // so this has to run on the UI thread.
             var enumerator = Application.Current.Windows.GetEnumerator();
             while( enumerator.MoveNext())
                 if (enumerator.Current.GetType() == typeof(T))
                  {
                      return (T)enumerator.Current;
                  }
             return default(T);
        }
        /*
    * this is used for get the string of account type from config file
    */
        public static string getTranslatedAccountTypeName(int currentAccountType)
        {
            // Like the language settings below, InputLanguageType must be configured or ToString
            // on the missing value throws.
            string InputLanguageType = ConfigurationManager.AppSettings["InputLanguageType"].ToString();
            // The language names are trimmed before use, so a setting of " English " is passed to
            // Messages.GetMessageByKey as "English".
            string multiLanguageIndex = ConfigurationManager.AppSettings["MultiLanguageLang1"].Trim();
            string multiLanguageIndex2 = ConfigurationManager.AppSettings["MultiLanguageLang2"].Trim();
            string accountTypeStr = "";
            //1-Admin 2-Manager 3-Staff
            switch (currentAccountType)
            {
                // Types outside 1 to 4 match no case and return an empty string.
                case 1:
                    if (InputLanguageType == "single")
                    {
                        accountTypeStr = Messages.GetMessageByKey(multiLanguageIndex, 4939);
                    }
                    else
                    {
                        // In any mode other than "single", both languages are joined with a slash,
                        // such as first-language text, "/", second-language text. This is the same
                        // slash at which the DataGrid helpers above cut headers.
                        accountTypeStr = Messages.GetMessageByKey(multiLanguageIndex, 4939) + "/" + Messages.GetMessageByKey(multiLanguageIndex2, 4939);
                    }
                    break;
                case 2:
                    if (InputLanguageType == "single")
                    {
                        accountTypeStr = Messages.GetMessageByKey(multiLanguageIndex, 4938);
                    }
                    else
                    {
                        accountTypeStr = Messages.GetMessageByKey(multiLanguageIndex, 4938) + "/" + Messages.GetMessageByKey(multiLanguageIndex2, 4938);
                    }
                    break;
                case 3:
                    if (InputLanguageType == "single")
                    {
                        accountTypeStr = Messages.GetMessageByKey(multiLanguageIndex, 4937);
                    }
                    else
                    {
                        accountTypeStr = Messages.GetMessageByKey(multiLanguageIndex, 4937) + "/" + Messages.GetMessageByKey(multiLanguageIndex2, 4937);
                    }
                    break;
                case 4:
                    if (InputLanguageType == "single")
                    {
                        // Type 4 is looked up by the string key "Advanced" rather than by a
                        // numeric key like the other types.
                        accountTypeStr = Messages.GetMessageByKey(multiLanguageIndex, "Advanced");
                    }
                    else
                    {
                        accountTypeStr = Messages.GetMessageByKey(multiLanguageIndex, "Advanced") + "/" + Messages.GetMessageByKey(multiLanguageIndex2, "Advanced");
                    }
                    break;
            }
            return accountTypeStr;
        }

        /*
        * this is used for get single language string of account type from config file
        */
        public static string getTranslatedSingleAccountTypeName(int currentAccountType, int languageIndex=1)
        {          
            // InputLanguageType is not read here. A languageIndex of 1, the default, picks the
            // first configured language; any other value, such as 2 or 0, picks the second.
            string multiLanguageIndex = ConfigurationManager.AppSettings["MultiLanguageLang1"].Trim();
            string multiLanguageIndex2 = ConfigurationManager.AppSettings["MultiLanguageLang2"].Trim();
            string accountTypeStr = "";
            //1-Admin 2-Manager 3-Staff
            switch (currentAccountType)
            {
                case 1:
                    if (languageIndex == 1)
                    {
                        accountTypeStr = Messages.GetMessageByKey(multiLanguageIndex, 4939);
                    }
                    else
                    {
                        accountTypeStr = Messages.GetMessageByKey(multiLanguageIndex2, 4939);
                    }
                 
                    break;
                case 2:
                    if (languageIndex == 1)
                    {
                        accountTypeStr = Messages.GetMessageByKey(multiLanguageIndex, 4938);
                    }
                    else
                    {
                        accountTypeStr = Messages.GetMessageByKey(multiLanguageIndex2, 4938);
                    }
                    break;
                case 3:
                    if (languageIndex == 1)
                    {
                        accountTypeStr = Messages.GetMessageByKey(multiLanguageIndex, 4937);
                    }
                    else
                    {
                        accountTypeStr = Messages.GetMessageByKey(multiLanguageIndex2, 4937);
                    }
                    break;
                case 4:
                    if (languageIndex == 1)
                    {
                        accountTypeStr = Messages.GetMessageByKey(multiLanguageIndex, "Advanced");
                    }
                    else
                    {
                        accountTypeStr = Messages.GetMessageByKey(multiLanguageIndex2, "Advanced");
                    }
                    break;
            }
            return accountTypeStr;
        }

        public static string GetMD5_32(string s, string _input_charset)  
        {  
            // The charset name is resolved with Encoding.GetEncoding, so an unknown name throws
            // ArgumentException. The same text in different charsets gives different bytes and so
            // a different hash.
            System.Security.Cryptography.MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();  
            byte[] t = md5.ComputeHash(System.Text.Encoding.GetEncoding(_input_charset).GetBytes(s));  
            StringBuilder sb = new StringBuilder(32);  
            for (int i = 0; i < t.Length;i++)  
            {  
              // Each of the 16 MD5 bytes becomes two lowercase hex digits, with a leading zero
              // where needed, so 0x0A gives "0a" and the result is always 32 characters long.
              sb.Append(t[i].ToString("x").PadLeft(2, '0'));  
            }  
            return sb.ToString();  
        } 


        #endregion
    }
}
