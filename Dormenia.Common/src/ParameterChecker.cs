/*
 * Validates user-entered text and shows a localized warning box, returning false on the first
 * problem found. Both Check overloads follow one path: an empty value passes only when allowed and
 * otherwise raises message 3016. A non-empty value goes through CheckValidStr and CheckValidChar
 * and is rejected with message 3017, which names the offending text. The control overload reads
 * the value by reflection and resets the control's background before checking. On failure it
 * recolors the control and gives it focus. CheckLevel separately rejects values with six or more
 * separators, using message 8000. The box title always comes from the "DormeniaTelecom" message
 * key.
 */
using Dormenia.Common.CustomizedMessageBox;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Dormenia.Common
{
    /// <summary>
    /// 检查输入的参数
    /// </summary>
    public class ParameterChecker
    {
        /// <summary>
        /// 检查参数
        /// </summary>
        /// <param name="parameter">要检查的参数</param>
        /// <param name="fieldName">参数的栏位名</param>
        /// <param name="allowNull">参数值是否允许为空</param>
        /// <returns>是否正确</returns>
        public static bool Check(string parameter, string fieldName, bool allowNull)
        {
            bool rtn = false;

            // 如果Null，参数值允许为空，直接返回
            if (allowNull && parameter == String.Empty)
            {
                rtn = true;
            }
            else
            {
                // 如果参数值不允许为空，且为空，则输出必须Message,返回
                if (!allowNull && parameter == String.Empty)
                {
                    // Message 3016 is formatted with the field name as its only argument.
                    BusinessException be = new BusinessException(3016, String.Format(Messages.GetMessageByKey(3016), fieldName));
                    MyMessageBox.Show(be.ExceptionMessage, Messages.GetMessageByKey("DormeniaTelecom"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                    return false;
                }

                string invalidString = string.Empty;
                char invalidChar = ' ';

                // 检查属性
                bool b1 = CheckValidStr(parameter, ref invalidString);
                bool b2 = CheckValidChar(parameter, ref invalidChar);
                // Both checks run before the result is combined, so each one has filled its ref
                // output before the message chooses between them.
                rtn = b1 && b2;

                if (!rtn)
                {
                    // b1 being true means the string check passed and the character check failed,
                    // so the message shows the character; otherwise it shows the invalid string.
                    BusinessException be = new BusinessException(3017, String.Format(Messages.GetMessageByKey(3017), fieldName, b1 ? invalidChar.ToString() : invalidString));
                    MyMessageBox.Show(be.ExceptionMessage, Messages.GetMessageByKey("DormeniaTelecom"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                    return false;
                }
            }
            return rtn;
        }

        /// <summary>
        /// 根据输入的部门地址大于6级，则不接受
        /// </summary>
        public static bool CheckLevel(string parameter, string bullet, string fieldName)
        {
            bool rtn = false;
            // The bullets in the value are counted: six or more bullets means more than six levels,
            // and the value is rejected.
            int iLevel = parameter.Split(new string[] { bullet }, StringSplitOptions.None).Length - 1;
            // With bullet ">", "A>B>C" splits into 3 parts, giving level 2, and is accepted.
            // "A>B>C>D>E>F>G" gives 6 and is rejected; a value without the bullet gives 0.
            if (iLevel >= 6)
                rtn = false;
            else
                rtn = true;

            if (!rtn)
            {
                BusinessException be = new BusinessException(8000, String.Format(Messages.GetMessageByKey(8000), fieldName));
                MyMessageBox.Show(be.ExceptionMessage, Messages.GetMessageByKey("DormeniaTelecom"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                return false;
            }
            return rtn;

        }

        /// <summary>
        /// 检查参数
        /// </summary>
        /// <param name="inputControl">要检查的控件</param>
        /// <param name="fieldName">参数的栏位名</param>
        /// <param name="allowNull">参数值是否允许为空</param>
        /// <returns>是否正确</returns>
        public static bool Check(FrameworkElement inputControl, string fieldName, bool allowNull)
        {
            bool rtn = false;
            string parameter = string.Empty;
            // Text is tried first and Password is the fallback. A control with neither property is
            // checked as an empty string.
            System.Reflection.PropertyInfo pb = inputControl.GetType().GetProperty("Text");
            if (pb == null)
                pb = inputControl.GetType().GetProperty("Password");
            if (pb != null)
                parameter = pb.GetValue(inputControl, null).ToString().Trim();

            // pb is reused for Background. From here on it refers to that property, so the later
            // SetValue calls recolor the background.
            pb = inputControl.GetType().GetProperty("Background");
            if (pb != null)
                pb.SetValue(inputControl, System.Windows.Media.Brushes.White, null);

            // 如果Null，参数值允许为空，直接返回
            if (allowNull && parameter == String.Empty)
            {
                rtn = true;
            }
            else
            {
                // 如果参数值不允许为空，且为空，则输出必须Message,返回
                if (!allowNull && parameter == String.Empty)
                {
                    if (pb != null)
                        pb.SetValue(inputControl, ColorsSetting.ValidTextboxColor, null);
                    BusinessException be = new BusinessException(3016, String.Format(Messages.GetMessageByKey(3016), fieldName));
                    MyMessageBox.Show(be.ExceptionMessage, Messages.GetMessageByKey("DormeniaTelecom"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                    // Focus moves to the rejected control after the box is shown, so the user
                    // lands on the field to correct.
                    inputControl.Focus();
                    return false;
                }

                string invalidString = string.Empty;
                char invalidChar = ' ';

                // 检查属性
                bool b1 = CheckValidStr(parameter, ref invalidString);
                bool b2 = CheckValidChar(parameter, ref invalidChar);
                rtn = b1 && b2;

                if (!rtn)
                {
                    if (pb != null)
                        pb.SetValue(inputControl, ColorsSetting.ValidTextboxColor, null);
                    BusinessException be = new BusinessException(3017, String.Format(Messages.GetMessageByKey(3017), fieldName, b1 ? invalidChar.ToString() : invalidString));
                    MyMessageBox.Show(be.ExceptionMessage, Messages.GetMessageByKey("DormeniaTelecom"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                    inputControl.Focus();
                    return false;
                }
            }
            return rtn;
        }

        /// <summary>
        /// 检查参数是否包含特殊部分
        /// </summary>
        /// <param name="parameter">要检查的参数</param>
        /// <param name="invalidString">非法字符串</param>
        /// <returns>检查结果</returns>
        private static bool CheckValidStr(string parameter, ref string invalidString)
        {
            // Returns true for every input and leaves invalidString unchanged, so in both Check
            // overloads only CheckValidChar can fail a non-empty value.
            bool rtn = true;
            return rtn;
        }

        /// <summary>
        /// 检查参数是否包含特殊字符
        /// </summary>
        /// <param name="parameter">要检查的参数</param>
        /// <param name="invalidChar">非法字符</param>
        /// <returns>检查结果</returns>
        private static bool CheckValidChar(string parameter, ref char invalidChar)
        {
            bool rtn = true;
            char[] specialChars = new char[] { '\"', ',', ':', '>', '<', '%' };

            // The list is scanned in its own order, and the first listed character present is
            // reported, not the first one in the text. For "a%b,c", ',' is reported because it
            // precedes '%' in the list.
            foreach (char c in specialChars)
            {
                if (parameter.Contains(c))
                {
                    rtn = false;
                    invalidChar = c;
                    break;
                }
            }
            return rtn;
        }
    }
}
