/*
 * Exposes a COM-visible object that reads and updates key values in an XML configuration file. A
 * caller first sets the file path with SetConfigurePath, then calls OpenKey or UpdateKey. Each of
 * these checks that the file exists, reloads it into the shared m_xml document, selects one list
 * node and scans its children, matching a child attribute against the key. Failures are stored in
 * m_ErrorMessage and read through GetErrorMessage. OpenKey signals failure by returning "", and
 * UpdateKey by returning 0.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Xml;
using System.IO;
using System.Security;
using System.Security.Cryptography;

// 公用的解码算法
// One class with 039's TextHelpers (039_BRIRITOR/src/LicenseChecks/Validate.cs), which holds the same DecodeBase64.
internal partial class TextHelpers
{
}//----end of TextHelpers

namespace BRIRITOR.Backup { 
	// 同接口中函数名称不得重复，否则在注册时会出现重复提示
	[Guid("62767A6F-554A-45E0-968D-29195AD2B4AF"),
	InterfaceType (ComInterfaceType.InterfaceIsIDispatch)] 
    public interface iInterface
	{
		/// <summary>
		/// Fixed dispatch ids let late-bound IDispatch callers invoke each member by number, so
		/// they should not change.
		/// </summary>
		[DispId (1)]
		void SetConfigurePath(string fileName);
		[DispId (2)]
		string OpenKey(string keyName);
		[DispId (3)]
		int UpdateKey(string strKey, string newValue);
		[DispId (4)]
		string GetErrorMessage();
	}


	/// <summary>
	/// With ClassInterfaceType.None, COM clients see only iInterface; the ProgId is the name used
	/// for late-bound creation.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	[ProgId("BRIRITOR.Backup.ConfigManager")]
	[GuidAttribute("56BB8DF7-3FDC-48F5-A3A3-19A8528C90F5")]
	public class ConfigManager:iInterface
	{
		private string m_ErrorMessage;						// 出错信息
		/// <summary>
		/// A null XmlResolver stops Load from fetching external entities or DTDs. OpenKey,
		/// UpdateKey and IsKeyExist share this document, and each one reloads it from disk.
		/// </summary>
		private XmlDocument m_xml = new XmlDocument { XmlResolver = null };		// XML文档对象
		/// <summary>
		/// Stays "" until SetConfigurePath is called, so SetConfigureFile rejects every call made
		/// before that.
		/// </summary>
		private string m_ConfigFileName = "";					// 配置文件名字

		public ConfigManager()
		{
		}	

		public void SetConfigurePath(string fileName)
		{
			m_ConfigFileName = fileName;
		}

		//设置并判断文件是否存在
		private bool SetConfigureFile(string strFile)
		{
			// A null name passes this test, but File.Exists returns false for null, so it still
			// ends with the not-found message.
			if(strFile == "")
			{
                SetErrorMessage(TextHelpers.DecodeBase64("SQBuAHAAdQB0ACAAZgBpAGwAZQAgAGkAcwAgAGUAbQBwAHQAeQAgACEA")); // 输入的文件名为空
				return false;
			}

			// 对于异常情形捕获
			if( File.Exists( strFile ) == false )
			{
                SetErrorMessage(TextHelpers.DecodeBase64("QwBvAG4AZgBpAGcAdQByAGEAdABpAG8AbgAgAGYAaQBsAGUAIABpAHMAIABuAG8AdAAgAGYAbwB1AG4AZAAgACEA")); // 配置文件不存在
				return false;
			}
			return true;
		}

		//获取配置文件中 操作键名为keyName中的值
        public string OpenKey(string keyName)
        {
            string keyNameDecode = keyName;

            // 错误内容存储于设置的m_ErrorMessage全局实例变量中，并由以下函数设置，同时检查文件是存在否，如果不存在，将显示错误
            string returnValueDecode = "";		// 操作的结果
            bool HasFind = false;	// 不存在此匹配的键名

            try
            {
                // 对于异常情形捕获
                if (SetConfigureFile(m_ConfigFileName) == false)
                    return "";

                // load XML file
                // 载入源数据
                m_xml.Load(m_ConfigFileName);
                // If no node matches, listNode is null and the loop throws. The same happens for a
                // child that lacks the attribute. The catch below records either exception's
                // message.
                XmlNode listNode = m_xml.SelectSingleNode(TextHelpers.DecodeBase64(""));
                foreach (XmlNode aNode in listNode.ChildNodes)
                {
                    if (aNode.Attributes[TextHelpers.DecodeBase64("")].Value == keyNameDecode)
                    {
                        //找到
                        returnValueDecode = aNode.Attributes[TextHelpers.DecodeBase64("")].Value.ToString();
                        HasFind = true;
                        // Only the first matching child is used.
                        break;
                    }
                }

                //不存在此键名
                if (!HasFind)
                {
                    // When no child matches, the method records this message and still returns "".
                    SetErrorMessage(TextHelpers.DecodeBase64("awBlAHkAIAA=") +
                    keyName +
                    TextHelpers.DecodeBase64("ACAAbgBvAHQAIABmAG8AdQBuAGQAIQA=")); // 某行的值
                }
            }
            catch (Exception e)
            {
                // 捕获错误并显示 写入m_ErrorMessage变量
                SetErrorMessage(e.Message);
            }

            return returnValueDecode;
        }//-------end of OpenKey

		// 更新键值
		public int UpdateKey(string strKey, string newValue)
		{
			// 错误内容存储于设置的m_ErrorMessage全局实例变量中，并由以下函数设置，同时检查文件是存在否，如果不存在，将显示错误
			int re = 0;		// 操作的结果
			try
			{
				// 对于异常情形捕获
				if( SetConfigureFile( m_ConfigFileName ) == false ) 	
					return 0;

				// 判断是否存在此键名
				if(IsKeyExist(strKey) == false)
				{
                    // IsKeyExist has already loaded the file once, and the Load below reads it
                    // again before the change is made.
                    SetErrorMessage(TextHelpers.DecodeBase64("awBlAHkAIAA=") +
                    strKey +
                    TextHelpers.DecodeBase64("ACAAbgBvAHQAIABmAG8AdQBuAGQAIQA=")); // 某行的值
					return 0;
				}

				// 开始加载配置文件
				m_xml.Load(m_ConfigFileName);
				XmlNode listNode = m_xml.SelectSingleNode(TextHelpers.DecodeBase64(""));

				// 查询并更新键名的值
				foreach(XmlNode aNode in listNode.ChildNodes) 
				{
					// Unlike OpenKey, this loop keeps going and changes every matching child. Save
					// then rewrites the whole file.
					if(aNode.Attributes[TextHelpers.DecodeBase64("")].Value == strKey )
						aNode.Attributes[TextHelpers.DecodeBase64("")].Value = newValue;
				}

				// 保存源数据
				m_xml.Save(m_ConfigFileName);
				
				// 返回成功
				re = 1;
			}
			catch(Exception e)
			{
				// 捕获错误并显示 写入m_ErrorMessage变量
				SetErrorMessage( e.Message);
			}

			// The result is 1 only if Save finishes. Any exception, including one thrown from
			// IsKeyExist, leaves it at 0.
			return re;
		}//-------end of UpdateKey

		// 查找并判断键是否存在于配置文件中
		private bool IsKeyExist(string str)
		{
			m_xml.Load(m_ConfigFileName);
            XmlNode listNode = m_xml.SelectSingleNode(TextHelpers.DecodeBase64(""));
			// Enumerating an XmlNode directly walks its child nodes, the same as ChildNodes does.
			foreach(XmlNode aNode in listNode)
			{
                if (aNode.Attributes[TextHelpers.DecodeBase64("")].Value == str)
					return true;
			}
			return false;
		}//--------end of IsKeyExist

		// 设置错误消息到m_ErrorMessage全局实例变量
		private void SetErrorMessage(string str)
		{
			// Nothing clears this field, so GetErrorMessage keeps returning the last failure even
			// after later calls succeed.
			m_ErrorMessage = str;
		}

		// 获取错误消息从m_ErrorMessage全局实例变量
		public string GetErrorMessage()
		{
			return m_ErrorMessage;
		}
	}//------end of ConfigManager
}//----namespace
