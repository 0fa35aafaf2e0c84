/*
 * Sends mail through the CDO COM library using a single Message object kept for the life of the
 * instance. The constructor writes the SMTP settings into that message's configuration fields.
 * Every Send overload ends in the List<string> overload, which sets the sender, recipients,
 * subject, body and file attachments and then sends. The overloads that take attachment contents
 * first write each one to disk, pass the paths on, and delete those files in finally, whether or
 * not sending succeeded. Dispose releases the COM object, so no Send may be called afterwards.
 */
namespace Dormenia.Common
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.IO;

    using CDO;
    using ADODB;

    public class EmailManagerExt : IDisposable
    {
        private Message message;

        /// <summary>
        /// Each setting is looked up by its CDO configuration field name and assigned; none of them
        /// apply until Update is called at the end.
        /// </summary>
        public EmailManagerExt(string serverHost, int serverPort, string serverAccount, string serverPassword, bool enableSsl)
        {
            message = new CDO.Message();
            IConfiguration iConfiguration = message.Configuration;
            Fields iConfigurationFields = iConfiguration.Fields;

            //SMTP服务器地址
            ADODB.Field field = iConfigurationFields["http://schemas.microsoft.com/cdo/configuration/smtpserver"];
            field.Value = serverHost;

            //SMTP服务器端口
            field = iConfigurationFields["http://schemas.microsoft.com/cdo/configuration/smtpserverport"];
            field.Value = serverPort;

            //设置smpt发送服务的方式，一般有两种
            field = iConfigurationFields["http://schemas.microsoft.com/cdo/configuration/sendusing"];
            // Port sending delivers over the network to the SMTP server set above, as opposed to a
            // local pickup directory.
            field.Value = CdoSendUsing.cdoSendUsingPort;

            //设置是否使用身份验证连接SMTP服务器
            field = iConfigurationFields["http://schemas.microsoft.com/cdo/configuration/smtpauthenticate"];
            // Basic authentication uses the account and password written to the next two fields.
            field.Value = CdoProtocolsAuthentication.cdoBasic;

            //发送邮件者邮箱地址
            field = iConfigurationFields["http://schemas.microsoft.com/cdo/configuration/sendusername"];
            field.Value = serverAccount;

            //发送邮件者的信箱密码
            field = iConfigurationFields["http://schemas.microsoft.com/cdo/configuration/sendpassword"];
            field.Value = serverPassword;

            //是否用SSL发送， 为了加密安全起见，
            field = iConfigurationFields["http://schemas.microsoft.com/cdo/configuration/smtpusessl"];
            field.Value = enableSsl;
            // Update commits every field value assigned above to the message configuration;
            // without it the message would not use these settings.
            iConfigurationFields.Update();
        }

        /// <summary>
        /// 发送邮件
        /// </summary>
        /// <param name="from">发送邮件地址</param>
        /// <param name="address">目标邮件地址</param>
        /// <param name="ccAddress">抄送邮件地址</param>
        /// <param name="subject">邮件主题</param>
        /// <param name="body">邮件内容</param>
        /// <param name="attach_contents">附件名称和内容列表</param>
        public void Send(string from, string address, string ccAddress, string subject, string body, List<KeyValuePair<string, Byte[]>> attach_contents)
        {
            // Single addresses are wrapped into one-element arrays; a null ccAddress becomes a
            // single null entry, which the joining loop in the final overload skips.
            this.Send(from, new string[] { address }, new string[] { ccAddress }, subject, body, attach_contents);
        }

        /// <summary>
        /// 发送邮件
        /// </summary>
        /// <param name="from">发送邮件地址</param>
        /// <param name="address">目标邮件地址</param>
        /// <param name="ccAddress">抄送邮件地址</param>
        /// <param name="subject">邮件主题</param>
        /// <param name="body">邮件内容</param>
        /// <param name="attach_contents">附件名称和内容列表</param>
        /// <param name="isWriteLogs">是否写入日志</param>
        public void Send(string from, string address, string ccAddress, string subject, string body, List<KeyValuePair<string, string>> attach_contents, bool isWriteLogs = true)
        {
            //附件文件路径列表
            List<string> files = new List<string>();

            string attachmentNames = string.Empty;

            try
            {
                //临时文件夹
                string destinationPath = AppDomain.CurrentDomain.BaseDirectory + "Temp\\";
                // Each call writes into a subfolder named with a random number below 10000 under
                // Temp in the application base directory, for example BaseDirectory\Temp\4821\.
                destinationPath = destinationPath + new Random().Next(10000) + "\\";
                if (!Directory.Exists(destinationPath))
                {
                    Directory.CreateDirectory(destinationPath);
                }

                foreach (KeyValuePair<string, string> kvp in attach_contents)
                {
                    string fileName = destinationPath + kvp.Key;

                    // File.CreateText writes UTF-8 text and overwrites any existing file of the
                    // same name.
                    using (StreamWriter sw = File.CreateText(fileName))
                    {
                        sw.Write(kvp.Value);
                        sw.Close();
                    }

                    // A repeated key maps to the same path, so the later content has already
                    // overwritten the file; the path is listed only once, so it is attached once
                    // and deleted once.
                    if (!files.Contains(fileName))
                    {
                        files.Add(fileName);
                        attachmentNames += fileName + Environment.NewLine;
                    }
                }

                // Continues in the path-based overload, which puts the files on the shared message
                // and sends it.
                this.Send(from, new string[] { address }, new string[] { ccAddress }, subject, body, files);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                //删除目录下的临时文件
                foreach (string fileName in files)
                {
                    // Runs whether sending succeeded or threw; only the listed files are deleted.
                    File.Delete(fileName);
                }
            }
        }

        /// <summary>
        /// 发送邮件
        /// </summary>
        /// <param name="from">发送邮件地址</param>
        /// <param name="addresses">目标邮件地址列表</param>
        /// <param name="ccAddresses">抄送邮件地址列表</param>
        /// <param name="subject">邮件主题</param>
        /// <param name="body">邮件内容</param>
        /// <param name="attach_contents">附件名称和内容列表</param>
        public void Send(string from, string[] addresses, string[] ccAddresses, string subject, string body, List<KeyValuePair<string, Byte[]>> attach_contents)
        {
            //附件文件路径列表
            List<string> files = new List<string>();

            try
            {
                //循环附件内容
                foreach (KeyValuePair<string, Byte[]> kvp in attach_contents)
                {
                    //将字节写入文件中
                    string fileName = AppDomain.CurrentDomain.BaseDirectory + "\\" + kvp.Key;
                    // Byte attachments are written straight into the application base directory
                    // under their key name, and File.Create replaces an existing file there.
                    FileStream fs = File.Create(fileName, kvp.Value.Length, System.IO.FileOptions.RandomAccess);
                    fs.Write(kvp.Value, 0, kvp.Value.Length);
                    fs.Close();
                    // A path is recorded only after its bytes have been written and the stream
                    // closed, and the finally block deletes only recorded paths.
                    files.Add(fileName);
                }
                this.Send(from, addresses, ccAddresses, subject, body, files);              
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                //删除目录下的临时文件
                foreach (string fileName in files)
                {
                    File.Delete(fileName);
                }
            }
        }

        /// <summary>
        /// 发送邮件
        /// </summary>
        /// <param name="from">发送邮件地址</param>
        /// <param name="addresses">目标邮件地址列表</param>
        /// <param name="ccAddresses">抄送邮件地址列表</param>
        /// <param name="subject">邮件主题</param>
        /// <param name="body">邮件内容</param>
        /// <param name="files">附件文件名称列表</param>
        public void Send(string from, string[] addresses, string[] ccAddresses, string subject, string body, List<string> files)
        {
            //发送人
            message.From = from;

            //目标多个地址用分号分隔
            string address = string.Empty;
            // Non-empty addresses are joined with semicolons; null or empty entries are skipped.
            // For example {"a@x", "", "b@y"} gives "a@x;" at index 0, nothing at index 1, then
            // "a@x;b@y".
            for (int i = 0; i < addresses.Length; i++)
            {
                if (!string.IsNullOrEmpty(addresses[i]))
                {
                    if(i < addresses.Length - 1) address += addresses[i] + ";";
                    else address += addresses[i];
                }
            }

            //抄送多个地址用分号分隔
            string ccAddress = string.Empty;
            // The same joining rule applies to CC; a one-element array holding null gives an empty
            // CC string.
            for (int i = 0; i < ccAddresses.Length; i++)
            {
                if (!string.IsNullOrEmpty(ccAddresses[i]))
                {
                    if (i < ccAddresses.Length - 1) ccAddress += ccAddresses[i] + ";";
                    else ccAddress += ccAddresses[i];
                }
            }

            //收件地址多个以分号隔开
            message.To = address;
            message.CC = ccAddress;

            //邮件标题
            message.Subject = subject;
            //邮件内容（注意此节点必须有否则附件将不会发送出去，也没有任何错误，很头疼）
            message.TextBody = body;

            // The message object is reused across calls, so attachments from an earlier send are
            // removed first; otherwise they would be sent again.
            if (message.Attachments != null)
            {
                message.Attachments.DeleteAll();
            }
            
            foreach (string file in files)
            {
                // Each file is attached by its path; the optional user name and password are
                // passed as null.
                message.AddAttachment(file, null, null);
            }
            
            //发送（发送的时候会做校验，只要有一个参数不符合要求则会报错）
            message.Send();
        }

        public void Dispose()
        {
            // Releases the COM reference and clears the field, so any later Send fails with a
            // NullReferenceException.
            System.Runtime.InteropServices.Marshal.ReleaseComObject(message);
            message = null;
            GC.Collect();
        }
    }
}
