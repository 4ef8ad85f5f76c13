using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO ;
using System.Text ;
using System.Text.RegularExpressions ;
using System.Threading;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.Web.Mail;
using System.Net;
using System.Web.Security;
using System.Drawing;
using System.Drawing.Imaging;
using Utility.Support;




namespace Utility
{    
    /// <summary>
    /// Comman Utility class
    /// </summary>
    public class Util
    {
       private static readonly string VALID_NODE = "VN";
        public Util()
        {
        }

        /// <summary>
        /// insert a node to a treenode
        /// </summary>
        /// <param name="htNodes">treenode hashtable</param>
        /// <param name="id">node id in hashtable</param>
        /// <param name="nodeText">node text</param>
        /// <param name="parentId">parent node id</param>
        /// <param name="tipType">only add node before a node which has this tipType </param>
        /// <returns>return the new node; it is only attached when the parent node exists</returns>
        public static TreeNode InsertNode(IDictionary htNodes, string id, string nodeText, string nodeValue, string parentId, string tipType)
        {
            // The node is always created and returned, even when it is not attached because the
            // parent is unknown or the id is already present.
            TreeNode node = new TreeNode (nodeText,nodeValue );

            if (parentId != null && htNodes.Contains(parentId))
            {
                TreeNode tnParent = (TreeNode)htNodes[parentId];
                int position = tnParent.ChildNodes.Count;

                // Walks back to just after the last child whose ToolTip equals tipType, or to 0
                // when none matches. With child tooltips [a, X, b] and tipType X, position is 2.
                if (tipType != null)
                {
                    while (position > 0 && tnParent.ChildNodes[position - 1].ToolTip != tipType)
                        position--;
                }

                // A duplicate id leaves the tree and the dictionary unchanged; the returned node
                // stays detached.
                if (!htNodes.Contains(id))
                {
                    tnParent.ChildNodes.AddAt(position, node);
                    htNodes.Add(id, node);
                }
            }

            return node;
        }
        /// <summary>
        /// insert a new node or updae a node text if it has been existed 
        /// </summary>
        /// <param name="htNodes">node hashtable</param>
        /// <param name="id">node id</param>
        /// <param name="nodeText">node text</param>
        /// <param name="nodeValue">node value</param>
        /// <param name="parentId">where the node should be added</param>
        /// <param name="liRoot">add a node to this arraylist if parentId is null</param>
        /// <returns>return implicitly created or explicitly created treenode</returns>
        public static TreeNode CreateNode(IDictionary htNodes, string id, string nodeText, string nodeValue, string parentId, IList liRoot)
        {
            TreeNode node;

            //if the node corresponding to the specified id has been added into htNodes,
            //do not create a new node but set text and corresponding values
            if (htNodes.Contains(id))
            {
                node = (TreeNode)htNodes[id];

                // An empty Text marks a placeholder, so a node that already has text keeps it.
                if (node.Text.Length == 0 && nodeText != null)      //a implicitly created node
                {
                    node.Text = nodeText;
                    node.Value = nodeValue ?? string.Empty;
                }
            }
            else
            {
                node = new TreeNode (nodeText,nodeValue);
                htNodes[id] = node;
            }


            // Placeholder calls pass null text, so they never attach themselves. A node is linked
            // into its parent or into liRoot only when its real data arrives.
            if (nodeText != null)
            {
                if (parentId != null)
                {
                    TreeNode parentNode = Util.CreateNode(htNodes, parentId, null, null, null, liRoot);
                    // The Contains check keeps a repeated id from adding the same child twice to
                    // one parent.
                    if (!parentNode.ChildNodes.Contains(node))
                        parentNode.ChildNodes.Add(node);
                }
                else if (liRoot != null)
                    liRoot.Add(node);
            }


            return node;

        }
        /// <summary>
        /// delete invalid node
        /// </summary>
        /// <param name="htNodes">node hashtable</param>
        /// <param name="validTip">tooltip that marks a valid node</param>
        public static void DeleteInvalidNodes(IDictionary htNodes, string  validTip)
        {
            TreeNode tn;
            
            // Marking must finish before any removal, so every ancestor of a valid node is known
            // before nodes are detached. A ToolTip longer than 30 characters also counts as valid.
            foreach (string id in htNodes.Keys)
            {
                tn = (TreeNode)htNodes[id];

                //if current node is the operation node that will be included in saved xml file,
                //mark all its parent node as valid node. valid node is only a temp mark in 
                //node.target,prevent parent node from being deleted incorrectly
                if (tn.ToolTip == validTip || tn.ToolTip.Length > 30)
                {
                    tn.Target = VALID_NODE;

                    // Climbing stops at an already marked parent, because its ancestors were
                    // marked when it was marked.
                    while (tn.Parent != null && tn.Parent.Target != VALID_NODE)
                    {
                        tn.Parent.Target = VALID_NODE;
                        tn = tn.Parent;
                    }
                }
            }

            // Only the dictionary's TreeNodes change here, not the dictionary, so enumerating Keys
            // stays valid. Nodes without a parent are never removed, and Target keeps the mark
            // afterwards.
            foreach (string id in htNodes.Keys)
            {
                tn = (TreeNode)htNodes[id];

                if (tn.Target != VALID_NODE)
                {
                    if (tn.Parent != null)
                        tn.Parent.ChildNodes.Remove(tn);
                }
            }
        }

        #region node search
        /// <summary>
        /// get all child node id
        /// </summary>
        /// <param name="node">treenode</param>
        /// <returns>string arrary</returns>
        public static string [] GetAllChildNodeIds(TreeNode node)
        {
            List<string> li = new List<string>();

            GetChildNodeIds(node, li);

            return li.ToArray ();
        }

        /// <summary>
        /// return node's all child id , include it self 
        /// </summary>
        /// <param name="node"> parent node</param>
        /// <param name="li">result list</param>
        private static void GetChildNodeIds(TreeNode node, List<string> li)
        {
            // Pre-order traversal: the node's own Value comes first, then each subtree in child
            // order.
            li.Add(node.Value);

            foreach (TreeNode n in node.ChildNodes)
            {
                GetChildNodeIds(n, li);
            }
        }

        #endregion


        /// <summary>
        /// Get http url response
        /// </summary>
        /// <param name="url">URL</param>
        /// <returns>response</returns>
        public static string GetUrlResponse(string url)
        {
            HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(url);
            using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
            {
                // GetResponse already throws WebException for error status codes. A non-OK success
                // status or a null stream falls through to the exception below, which names the
                // URL.
                if (resp.StatusCode == HttpStatusCode.OK)
                {
                    using (Stream stream = resp.GetResponseStream())
                    {
                        if (stream != null)
                        {
                            using (StreamReader sr = new StreamReader(stream))
                            {
                                return sr.ReadToEnd();
                            }
                        }
                    }
                }
            }
            throw new WebException("请求未返回结果,URL:"+url);
        }

        /// <summary>
        /// boolean value to "Yes"/"No"
        /// </summary>
        /// <param name="_bool">boolean value </param>
        /// <returns>string value "Yes"/"No" </returns>
        public static string FormatBool(object _bool)
        {
            // Convert.ToBoolean gives false for null, so null yields "No". Strings other than
            // "true"/"false" throw FormatException.
            bool status = Convert.ToBoolean(_bool);

            if (status) return "Yes";

            return "No";
        }

        /// <summary>
        /// get attchemnt folder
        /// </summary>
        /// <param name="configFolder">root folder</param>
        /// <returns>physical path</returns>
        public static string GetPhysicalFolder(string configFolder)
        {
            string folder = ConfigManager.GetConfig(configFolder);

            // A value with no "\\" and no ":" is treated as relative to the application base
            // directory. For example, "Upload" becomes BaseDirectory\Upload, while "D:\Files" is
            // returned unchanged. A missing setting is returned as null.
            if (folder != null && folder.IndexOf(@"\\")<0 && folder.IndexOf(":") < 0)
                folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, folder);

            return folder;
        }

        /// <summary>
        /// pass in plain text, return a twice MD5-hashed stored password value
        /// </summary>
        /// <param name="plainPwd">plain text</param>
        /// <returns>encrytped password</returns>
        public static string GetEncryptedPassword(string plainPwd)
        {
            // Null or empty input is replaced by DefaultAttribute.PASSWORD before hashing.
            if (plainPwd == null || plainPwd.Length == 0)
                return GetMD5String(DefaultAttribute.PASSWORD);
            else
                return GetMD5String(plainPwd);
        }

        /// <summary>
        /// Calcul the string's MD5 code twice.
        /// </summary>
        /// <param name="plain">plain string</param>
        /// <returns>MD5 code</returns>
        private static string GetMD5String(string plain)
        {
            // The second pass hashes the uppercase hex string produced by the first pass, not the
            // raw digest bytes.
            string value = FormsAuthentication.HashPasswordForStoringInConfigFile(plain, "MD5");
            return FormsAuthentication.HashPasswordForStoringInConfigFile(value, "MD5");
        }

        /// <summary>
        /// new a 20 char guid
        /// </summary>
        /// <param name="prefix">guid start string , max length is 8</param>
        /// <returns>20 char guid</returns>
        public static string NewGuid(string prefix)
        {
            // A null prefix throws. The result is always 20 characters: "ORD" plus 17 hex digits,
            // for example.
            if (prefix.Length > 8)
                prefix = prefix.Substring(0, 8);

            return prefix + System.Guid.NewGuid().ToString("N").Substring(0, 20 - prefix.Length);
        }

        /// <summary>
        /// 产生一个唯一的guid
        /// </summary>
        /// <returns>guid字符值</returns>
        public static string NewGuid()
        {
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// check if the input arg contains sql inject code
        /// </summary>
        public static bool HasSqlInject(string sArgs)
        {
            // The keyword list needs a word boundary only after the keyword, case-insensitively.
            // "UPDATE t" matches but "executive" does not.
            if (sArgs==null || ( !regExSql.IsMatch (sArgs)))
                return false;
            else
                return true;
        }

        public static string GetUserType(string type)
        {
            string userType = "";
            // Null, empty or any unlisted code returns an empty string.
            if (string.IsNullOrEmpty(type))
                return userType;
            else
            {
                if (type == "User")
                    userType = "用户";
                else if (type == "Officer")
                    userType = "正职领导";
                else if (type == "ViceOfficer")
                    userType = "中层领导";
                else if (type == "SysAdmin")
                    userType = "管理员";                                      
            }
            return userType;     
        }
        /// <summary>
        /// 获取本地化消息
        /// </summary>
        /// <param name="name">要获取的消息key，必须在resx文件中预定义好</param>
        /// <param name="args">消息格式参数</param>
        public static string GetMessage(string name, params object[] args)
        {
            // With no args, string.Format is skipped, so braces in the resource text stay literal.
            // Inside this class, GetMessage(name) binds to the private overload rather than to
            // this one.
            if( args.Length == 0 )
                return GetMessage(name);
            else
                return string.Format( GetMessage(name),args);
        }

        private static string GetMessage(string name)
        {
			object resObj=null;

			resObj = HttpContext.GetGlobalResourceObject("GlobaResource", name, Thread.CurrentThread.CurrentUICulture);

            // A missing key is rendered as "#name#" so that it shows up on the page instead of
            // failing.
            if (resObj == null)
                return "#" + name + "#";
            else
                return resObj.ToString();            
        }

		/// <summary>
		/// 根据每个枚举字段，以及自定义属性NamedValueAttribute，生成可供数据绑定的对象，用于创建下拉菜单
        /// <example>
        /// public enum Status
        /// {
        ///     [NamedValue("UnAssigned", "未分配")]
        ///     UnAssigned,
        ///     [NamedValue("Assigned", "已分配")]
        ///     Assigned,
        ///     [NamedValue("Working", "已接收")]
        ///     Working,
        ///     [NamedValue("Resolved", "已解决")]
        ///     Resolved,
        ///     [NamedValue("Closed", "已关闭")]
        ///     Closed
        ///}
		/// </example>
		/// </summary>
		public static IList<EnumDataSource<T>.EnumAdapter> GetEnumDataSource<T>()
		{
#region 在缓存中记录type

			string key = typeof(T).Name;
			// The key is re-checked inside the lock because Hashtable.Add throws on a duplicate
			// key. Reads stay outside the lock, since Hashtable supports many readers alongside
			// one writer.
			if( !htEnumCache.ContainsKey(key) )
			{
				lock(sycObj)
				{
					if( !htEnumCache.ContainsKey(key) )
						htEnumCache.Add(key, new EnumDataSource<T>() );
				}
			}

            return htEnumCache[key] as IList<EnumDataSource<T>.EnumAdapter>; 

#endregion
		}

		/// <summary>
		/// 根据枚举值获取显示值
		/// </summary>
		/// <typeparam name="T">枚举类型</typeparam>
		/// <param name="val">枚举类型的值</param>
		/// <returns>显示值</returns>
		public static string GetEnumDisplayValue<T>(T val)
		{
			IList<EnumDataSource<T>.EnumAdapter> list = GetEnumDataSource<T>();
			foreach(EnumDataSource<T>.EnumAdapter e in list)
			{
				// Compares with Equals and returns null when no adapter holds val.
				if( e.Value.Equals(val) )
					return e.DisplayValue;
			}
			return null;
		}



        /// <summary>
        /// 将image转换为字节流
        /// </summary>
        /// <param name="imageIn">image类型参数</param>
        /// <returns>和图形一致的字节数据</returns>
        public static byte[] imageToByteArray(System.Drawing.Image imageIn)
        {
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            // Always encodes as PNG, whatever the source image's format.
            imageIn.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
            byte[] b = ms.ToArray();
            ms.Close();
            ms.Dispose();
            return b;
        }


        /// <summary>
        /// 得到短信的运营商代码：号码长度不超过7位时为106，否则取号码前三位
        /// </summary>
        /// <param name="telNo">短信号码</param>
        public static String GetTelCode(String telNo)
        {
            String telCode = "";
            if (telNo.Length <= 7)
            {
                telCode = "106";
            }
            else
            {
                telCode = telNo.Substring(0, 3);
            }
            return telCode;
        }

        /// <summary>
        /// 扫描插件相关
        /// </summary>
        public static void AddScaner(String Folder, String UploadFileUrl)
        {
            // Without an upload URL, the one-argument script call is emitted. The RecvFileName
            // handler below is written to the response in both cases.
            if (String.IsNullOrEmpty(UploadFileUrl ))
            {
                JSUtil.ExecuteScript("IntialScaner('" + Folder + "')");
            }
            else
            {
                JSUtil.ExecuteScript("IntialScaner('" + Folder + "','" + UploadFileUrl + "')");
            }



            String js = "<script language='javascript' for='MyTwain' event='RecvFileName(sPostedFileName, bIsPosted)'> if(bIsPosted)alert('文件上传成功,文件名为:'+sPostedFileName);else alert('文件上传不成功,文件保存在本机路径为:'+sPostedFileName);</script>";
            HttpContext.Current.Response.Write(js);
        }
        /// <summary>
        /// 得到中文的拼音字符首字母，
        /// </summary>
        public static string GetPY(string pvString)
        {
            string Express = "";
            for (int i = 0; i < pvString.Length; i++)
            {
                // Handles one character at a time; each contributes at most one letter, a space or
                // nothing. The whole result is lowercased at the end.
                Express += GetOneIndex(pvString.Substring(i, 1));
            }
            return Express.ToLower();
        }


        /// <summary>
        /// 得到中文的拼音字符
        /// </summary>
        /// <param name="OneIndexTxt">中文的字符</param>
        private static string GetOneIndex(string OneIndexTxt)
        {
            try
            {
                // Characters below 256 pass through unchanged. For an unmappable character,
                // Encoding.Convert substitutes a one-byte '?', so gbBytes[1] throws and the catch
                // returns "".
                if (Convert.ToChar(OneIndexTxt) < 0 || Convert.ToChar(OneIndexTxt) >= 256)
                {
                    Encoding encoding = Encoding.GetEncoding("gb2312"); ;
                    byte[] unicodeBytes = Encoding.Unicode.GetBytes(OneIndexTxt);
                    byte[] gbBytes = Encoding.Convert(Encoding.Unicode, encoding, unicodeBytes);
                    // Each byte minus 160 becomes two digits, and the pairs are concatenated.
                    // Bytes 176 and 161 give "16" and "01", which is 1601.
                    return GetX(Convert.ToInt32(String.Format("{0:D2}", Convert.ToInt16(
                    gbBytes[0]) - 160) + String.Format("{0:D2}", Convert.ToInt16(
                    gbBytes[1]) - 160)));
                }
                else
                {
                    return OneIndexTxt;
                }
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// 得到中文的字母
        /// </summary>
        /// <param name="GBCode">中文字符编码</param>
        /// <returns>字母</returns>
        private static string GetX(int GBCode)
        {
            // Codes below 1601, from 5590 to 5600 or above 8794 fall through to " ". The letters
            // I, U and V are never returned.
            if (GBCode >= 1601 && GBCode < 1637) return "A";
            if (GBCode >= 1637 && GBCode < 1833) return "B";
            if (GBCode >= 1833 && GBCode < 2078) return "C";
            if (GBCode >= 2078 && GBCode < 2274) return "D";
            if (GBCode >= 2274 && GBCode < 2302) return "E";
            if (GBCode >= 2302 && GBCode < 2433) return "F";
            if (GBCode >= 2433 && GBCode < 2594) return "G";
            if (GBCode >= 2594 && GBCode < 2787) return "H";
            if (GBCode >= 2787 && GBCode < 3106) return "J";
            if (GBCode >= 3106 && GBCode < 3212) return "K";
            if (GBCode >= 3212 && GBCode < 3472) return "L";
            if (GBCode >= 3472 && GBCode < 3635) return "M";
            if (GBCode >= 3635 && GBCode < 3722) return "N";
            if (GBCode >= 3722 && GBCode < 3730) return "O";
            if (GBCode >= 3730 && GBCode < 3858) return "P";
            if (GBCode >= 3858 && GBCode < 4027) return "Q";
            if (GBCode >= 4027 && GBCode < 4086) return "R";
            if (GBCode >= 4086 && GBCode < 4390) return "S";
            if (GBCode >= 4390 && GBCode < 4558) return "T"; if (GBCode >= 4558 && GBCode < 4684) return "W";
            if (GBCode >= 4684 && GBCode < 4925) return "X";
            if (GBCode >= 4925 && GBCode < 5249) return "Y";
            if (GBCode >= 5249 && GBCode <= 5589) return "Z";
            if (GBCode >= 5601 && GBCode <= 8794)
            {
                string tmp = "cjwgnspgcenegypbtwxzdxykygtpjnmjqmbsgzscyjsyyfpggbzgydywjkgaljswkbjqhyjwpdzlsgmrybywwccgznkydgttngjeyekzydcjnmcylqlypyqbqrpzslwbdgkjfyxjwcltbncxjjjjcxdtqsqzycdxxhgckbphffsspybgmxjbbyglbhlssmzmpjhsojnghdzcdklgjhsgqzhxqgkezzwymcscjnyetxadzpmdssmzjjqjyzcjjfwqjbdzbjgdnzcbwhgxhqkmwfbpbqdtjjzkqhylcgxfptyjyyzpsjlfchmqshgmmxsxjpkdcmbbqbefsjwhwwgckpylqbgldlcctnmaeddksjngkcsgxlhzaybdbtsdkdylhgymylcxpycjndqjwxqxfyyfjlejbzrwccqhqcsbzkymgplbmcrqcflnymyqmsqtrbcjthztqfrxchxmcjcjlxqgjmshzkbswxemdlckfsydsglycjjssjnqbjctyhbftdcyjdgwyghqfrxwckqkxebpdjpxjqsrmebwgjlbjslyysmdxlclqkxlhtjrjjmbjhxhwywcbhtrxxglhjhfbmgykldyxzpplggpmtcbbajjzyljtyanjgbjflqgdzyqcaxbkclecjsznslyzhlxlzcghbxzhznytdsbcjkdlzayffydlabbgqszkggldndnyskjshdlxxbcghxyggdjmmzngmmccgwzszxsjbznmlzdthcqydbdllscddnlkjyhjsycjlkohqasdhnhcsgaehdaashtcplcpqybsdmpjlpcjaqlcdhjjasprchngjnlhlyyqyhwzpnccgwwmzffjqqqqxxaclbhkdjxdgmmydjxzllsygxgkjrywzwyclzmcsjzldbndcfcxyhlschycjqppqagmnyxpfrkssbjlyxyjjglnscmhcwwmnzjjlhmhchsyppttxrycsxbyhcsmxjsxnbwgpxxtaybgajcxlypdccwqocwkccsbnhcpdyznbcyytyckskybsqkkytqqxfcwchcwkelcqbsqyjqcclmthsywhmktlkjlychwheqjhtjhppqpqscfymmcmgbmhglgsllysdllljpchmjhwljcyhzjxhdxjlhxrswlwzjcbxmhzqxsdzpmgfcsglsdymjshxpjxomyqknmyblrthbcftpmgyxlchlhlzylxgsssscclsldclepbhshxyyfhbmgdfycnjqwlqhjjcywjztejjdhfblqxtqkwhdchqxagtlxljxmsljhdzkzjecxjcjnmbbjcsfywkbjzghysdcpqyrsljpclpwxsdwejbjcbcnaytmgmbapclyqbclzxcbnmsggfnzjjbzsfqyndxhpcqkzczwalsbccjxpozgwkybsgxfcfcdkhjbstlqfsgdslqwzkxtmhsbgzhjcrglyjbpmljsxlcjqqhzmjczydjwbmjklddpmjegxyhylxhlqyqhkycwcjmyhxnatjhyccxzpcqlbzwwwtwbqcmlbmynjcccxbbsnzzljpljxyztzlgcldcklyrzzgqtgjhhgjljaxfgfjzslcfdqzlclgjdjcsnclljpjqdcclcjxmyzftsxgcgsbrzxjqqcczhgyjdjqqlzxjyldlbcyamcstylbdjbyregklzdzhldszchznwczcllwjqjjjkdgjcolbbzppglghtgzcygezmycnqcycyhbhgxkamtxyxnbskyzzgjzlqjdfcjxdygjqjjpmgwgjjjpkjsbgbmmcjssclpqpdxcdyykypcjddyygywchjrtgcnyqldkljczzgzccjgdyksgpzmdlcphnjafyzdjcnmwescsglbtzcgmsdllyxqsxsbljsbbsgghfjlwpmzjnlyywdqshzxtyywhmcyhywdbxbtlmswyyfsbjcbdxxlhjhfpsxzqhfzmqcztqcxzxrdkdjhnnyzqqfnqdmmgnydxmjgdhcdycbffallztdltfkmxqzdngeqdbdczjdxbzgsqqddjcmbkxffxmkdmcsychzcmljdjynhprsjmkmpcklgdbqtfzswtfgglyplljzhgjjgypzltcsmcnbtjbhfkdhbyzgkpbbymtdlsxsbnpdkleycjnycdykzddhqgsdzsctarlltkzlgecllkjljjaqnbdggghfjtzqjsecshalqfmmgjnlyjbbtmlycxdcjpldlpcqdhsycbzsckbzmsljflhrbjsnbrgjhxpdgdjybzgdlgcsezgxlblgyxtwmabchecmwyjyzlljjshlgndjlslygkdzpzxjyyzlpcxszfgwyydlyhcljscmbjhblyjlycblydpdqysxktbytdkdxjypcnrjmfdjgklccjbctbjddbblblcdqrppxjcglzcshltoljnmdddlngkaqakgjgyhheznmshrphqqjchgmfprxcjgdychghlyrzqlcngjnzsqdkqjymszswlcfqjqxgbggxmdjwlmcrnfkkfsyyljbmqammmycctbshcptxxzzsmphfshmclmldjfyqxsdyjdjjzzhqpdszglssjbckbxyqzjsgpsxjzqznqtbdkwxjkhhgflbcsmdldgdzdblzkycqnncsybzbfglzzxswmsccmqnjqsbdqsjtxxmbldxcclzshzcxrqjgjylxzfjphymzqqydfqjjlcznzjcdgzygcdxmzysctlkphtxhtlbjxjlxscdqccbbqjfqzfsltjbtkqbsxjjljchczdbzjdczjccprnlqcgpfczlclcxzdmxmphgsgzgszzqjxlwtjpfsyaslcjbtckwcwmytcsjjljcqlwzmalbxyfbpnlschtgjwejjxxglljstgshjqlzfkcgnndszfdeqfhbsaqdgylbxmmygszldydjmjjrgbjgkgdhgkblgkbdmbylxwcxyttybkmrjjzxqjbhlmhmjjzmqasldcyxyqdlqcafywyxqhz";
                // Only four-digit codes reach here. The first two digits minus 56 select a block
                // of 94 entries, and the last two digits index into it (1-based). For 5601: 0*94 +
                // 1 = 1, which is tmp[0]. For 8794: 31*94 + 94 = 3008, which is tmp[3007].
                int GBValue = Convert.ToInt16(GBCode.ToString().Substring(0, 2)) - 56;
                string GBValue1 = GBCode.ToString();
                int ptr = GBValue * 94 + Convert.ToInt16(GBValue1.Substring(GBValue1.Length - 2, 2));
               
                return tmp.Substring(ptr - 1, 1);
            }
            return " ";
        }
#region 正则表达式
        static Regex regExSql = new Regex(@"(insert|update|delete|truncate|exec)\b|drop\W+table|xp_cmdshell", RegexOptions.Compiled | RegexOptions.IgnoreCase);
#endregion

#region 枚举处理
		private static object sycObj = new object();
		private static Hashtable htEnumCache = new Hashtable();
#endregion
    }
};
