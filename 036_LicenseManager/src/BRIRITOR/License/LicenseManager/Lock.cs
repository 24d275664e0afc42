/*
 * Decides at run time whether the product may be used, exposed to COM clients through the ILock
 * dispatch interface. Each public method takes a key of the form "productCode;randomNumber" and
 * requires RandomNumber.GetProductRandomNumber on the first part to equal the second. SetKey
 * stores the accepted number for ToString, and GetSyn hashes the product code with the decrypted
 * key file content. IsSyn also consults Validator.Validate and then checks today against the day
 * list the installer serialized, pruning past days and writing the list back. GetSyn and IsSyn
 * report failure as an empty string or false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Reflection;
using System.Threading;

namespace BRIRITOR.License.LicenseManager
{
    /// <summary>
    /// IDispatch-only interface with fixed DispIds, so late-bound COM callers reach members by
    /// these ids; the Guid fixes the interface identity.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("0A71EFF8-1223-4bbf-B4E3-D039969BF283")]
    public interface ILock
    {
        /// <summary>
        /// 设置密钥
        /// </summary>
        /// <param name="key"></param>
        [DispId(1)]
        void SetKey(string key);

        /// <summary>
        /// 解密的诚信码
        /// </summary>
        [DispId(2)]
        string ToString();


        /// <summary>
        /// 获取校验码
        /// </summary>
        ///<param name="productCode">产品介质编号</param>
        ///<param name="key">产品使用密钥</param>
        ///<returns>返回锁本次使用对应的随机码</returns>
        [DispId(3)]
        string GetSyn(string productCode, string key);


        /// <summary>
        /// 验证该校验码的合法性
        /// </summary>
        [DispId(4)]
        bool IsSyn(string productCode, string key, string value);
    }


    public class Lock : ILock
    {
        /// <summary>
        /// Holds the random number accepted by the last SetKey call, or empty after a failed one.
        /// </summary>
        private string _syskey = "";
        private string _keyfile = LicenseTextHelper.DecodeBase64("");
        private string fileName = LicenseTextHelper.DecodeBase64("ewAwAH0ALgBEAGEAdABhAC4AZABhAHQA");

        public Lock()
        {
            fileName = string.Format(fileName,GetType().Namespace);
            _keyfile = string.Format(_keyfile, GetType().Namespace);
        }


        #region ILock 成员

        public void SetKey(string key)
        {
            string[] strkeys = key.Split(';');
            // Exactly two parts are needed: "a;b" goes on to the check, while "a" or "a;b;c"
            // clears the stored value; a null key throws here because Split is called on it.
            if (strkeys.Length == 2)
            {
                string randomNum = BRIRITOR.License.TelroRex.RandomNumber.GetProductRandomNumber(strkeys[0].ToString());
                if (randomNum == null || randomNum != strkeys[1].ToString())
                {
                    _syskey = "";//随即数已不可用
                    return;
                }
                _syskey = strkeys[1].ToString();
            }
            else
                _syskey = "";//随即数未加载成功
        }

        // 请求： productcode;sylkey 
        public override string ToString()
        {
            return _syskey;
        }


        //获取校验码
        public string GetSyn(string productCode, string key)
        {
            string hashvalue="";
            try
            {
                string[] strkeys = key.Split(';');
                if (strkeys.Length == 2)
                {
                    string randomNum = BRIRITOR.License.TelroRex.RandomNumber.GetProductRandomNumber(strkeys[0].ToString());
                    if (randomNum == null || randomNum != strkeys[1].ToString())
                    {
                        hashvalue = "";//随即数已不可用
                        return hashvalue;
                    }
                    BRIRITOR.License.TelroRex.HashTool hashTool = new BRIRITOR.License.TelroRex.HashTool();
                    // GetPuK returns an empty string if the key file cannot be read or decrypted,
                    // and that empty value is what HashTool then receives.
                    hashvalue = hashTool.GetHashValueByProductCode(GetPuK(), productCode);
                }
                else
                    hashvalue = "";//随即数未加载成功

            }
            catch (Exception)
            {
                // Any exception yields the empty result, since hashvalue is only set after the
                // hash call succeeds.
                return hashvalue;
            }
            return hashvalue;
        }

        //验证校验码是否合法
        public bool IsSyn(string productCode, string key, string value)
        {
            // Every call waits one second before checking, including calls that then fail.
            Thread.Sleep(1000);//停1S,防止暴力破解
            bool getresult = false;
            try
            {
                string[] strkeys = key.Split(';');
                if (strkeys.Length==2)
                {
                    BRIRITOR.License.Validator.Validate validate = new BRIRITOR.License.Validator.Validate();
                    // The key must first pass Validator.Validate: its ToString after SetKey has to
                    // equal the random number part.
                    validate.SetKey(key);
                    if (validate.ToString() != strkeys[1].ToString())
                        return false;
                    string randomNum = BRIRITOR.License.TelroRex.RandomNumber.GetProductRandomNumber(strkeys[0].ToString());
                    if (randomNum == null || randomNum != strkeys[1].ToString())
                    {
                        getresult = false;//随即数已不可用
                        return getresult;
                    }
                    DateTime dt = DateTime.Now;
                    // Midnight of today, so the pruning below removes earlier days but keeps
                    // today.
                    DateTime currday = new DateTime(dt.Year, DateTime.Now.Month, DateTime.Now.Day);

                    //增加包过时间验证
                    string stringdatepath = Directory.GetParent(Assembly.GetExecutingAssembly().Location).FullName + LicenseTextHelper.DecodeBase64("XAA=") + fileName;
                    List<String> listday = new List<string>();

                    string perdate = string.Format(LicenseTextHelper.DecodeBase64("ewAwADoAMAAwADAAMAB9AA=="), DateTime.Now.Year) + string.Format(LicenseTextHelper.DecodeBase64("ewAwADoAMAAwAH0A"), DateTime.Now.Month) + string.Format(LicenseTextHelper.DecodeBase64("ewAwADoAMAAwAH0A"), DateTime.Now.Day);
                    if (File.Exists(stringdatepath))
                    {
                        using (Stream flstream = File.Open(stringdatepath, FileMode.Open))
                        {
                            BinaryFormatter bformatter = new BinaryFormatter();
                            // The binder only lets List<string> through, so a data file holding
                            // any other type throws and IsSyn returns false.
                            bformatter.Binder = new StringListBinder();
                            listday = (List<String>)bformatter.Deserialize(flstream);
                            flstream.Close();//关闭
                        }

                        //只要当日包含在其中就合法
                        if (listday != null && listday.Contains(perdate))
                        {
                            // getresult is already true here, so an exception while pruning or
                            // rewriting lands in the catch and the method still returns true.
                            getresult = true;
                            //删除以前的数据
                            for (int i = listday.Count - 1; i >= 0; i--)
                            {
                                string day = listday[i];
                                DateTime date = new DateTime(Convert.ToInt32(day.Substring(0, 4)), Convert.ToInt32(day.Substring(4, 2)), Convert.ToInt32(day.Substring(6, 2)));
                                if (date < currday)
                                    listday.Remove(day);
                            }
                            //序列化
                            if (File.Exists(stringdatepath))
                            {
                                using (Stream flstream = File.Open(stringdatepath, FileMode.Open))
                                {
                                    BinaryFormatter bformatter = new BinaryFormatter();
                                    bformatter.Serialize(flstream, listday);
                                    flstream.Close();//关闭
                                }
                            }
                            return getresult;
                        }
                        else
                            return false;//第一次使用时间超过了边界或为真
                    }
                    else
                        return false;//不存在时间文件
                }
                else
                    getresult = false;//随即数未加载成功
            }
            catch (Exception ex)
            {

            }
            return getresult;
        }

        //获取公钥
        private string GetPuK()
        {
            try
            {
                string puk = "<RSAKeyValue>RSA_KEY_PLACEHOLDER</RSAKeyValue>";
                int bits = 1024;
                //get pukfile path
                string mindpath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + LicenseTextHelper.DecodeBase64("XAA=") + _keyfile;
                // Reads the single line the installer wrote to the key file next to this assembly
                // and passes it to DecryptionTool with the same 1024-bit size the installer gave
                // EncryptString.
                StreamReader srtr = new StreamReader(mindpath);
                string strdata = srtr.ReadLine();
                srtr.Close();
                BRIRITOR.License.TelroRex.DecryptionTool _decryptTool = new BRIRITOR.License.TelroRex.DecryptionTool();
                strdata = _decryptTool.DecryptString(strdata, bits, puk);
                return strdata;
            }
            catch (Exception ex)
            {
                // A missing or unreadable key file, or a failed decryption, gives an empty string
                // instead of an exception.
                return "";
            }
        }
        #endregion

        private sealed class StringListBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Accepts only type names starting with the List<string> prefix, whatever the
                // assembly name; every other type throws SerializationException.
                if (typeName != null && typeName.StartsWith("System.Collections.Generic.List`1[[System.String,", StringComparison.Ordinal))
                    return typeof(List<string>);
                throw new SerializationException();
            }
        }
    }
}
