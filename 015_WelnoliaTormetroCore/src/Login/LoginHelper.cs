/*
 * Tracks who is signed in on this client and drives the login flows against a remote login service
 * reached through ProxyManager. On first access the singleton loads a cached LoginVo from a
 * DES-encrypted file under UsersDataPath. Login then reuses that cached login offline for up to
 * CNS_OfflineDays, or confirms it with the server by userId and device code. Without a stored
 * user, GetLoginQrcode fetches a QR code into QrcodeVo or builds an offline one, TryLogin polls
 * the server for that code's scan state, and OfflineLogin accepts a typed code equal to
 * QrcodeVo.id. Every successful path goes through LoginHandler, which replaces LoginVo, saves it,
 * refreshes the avatar and raises OnLogin.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using Welnolia.Tormetro.Core.App;
using Welnolia.Tormetro.Core.Async;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Proxy;
using RestSharp;
namespace Welnolia.Tormetro.Core.Login
{
    class LoginHelper
    {
        /// <summary>
        /// Base of the offline login URL that OfflineBuildQrcode puts into the QR code.
        /// </summary>
        public const string CNS_WxLoginUrl = "https://wx.login-service.example";
        /// <summary>
        /// File name under PathHelper.UsersDataPath that Read and Save use for the encrypted
        /// LoginVo.
        /// </summary>
        private const string CNS_LoginDataFile = "user";
        /// <summary>
        /// Guards the check-and-set of _isLogining in Login.
        /// </summary>
        private object _lockObj = new object();
        /// <summary>
        /// Guards _isRequestingQrcode and _qrcodeRequestVersion; the network request itself runs
        /// without holding it.
        /// </summary>
        private readonly object _qrcodeRequestLock = new object();
        /// <summary>
        /// 校验码公钥
        /// </summary>
        private const string CNS_VerifyCode_PublicKey = "MIGfMA0GCSqGSIb3DQEBAQUAA4GNADCBiQKBgQCaew0xypZ2s4IFa6kF49efaA+fvzuovONMUIYNKVcXm4/9ZpIQujd5jsAPMtN1zlHV+a6JEPbosJElyjt9QZBt/ruMn6FQVzBo4VSdre9iGA2QYx6uBHsatex+ub9srWY3EU1Mfez3PGa1CK7DfxvcdXIRV1V4fIkBV9AGjtVGVwIDAQAB";
        /// <summary>
        /// 秘钥
        /// </summary>
        private const string CNS_key = "PH_KEY_8";
        /// <summary>
        /// 加密向量
        /// </summary>
        private const string CNS_iv = "PH_IV_08";
        //离线登录有效天数
        private const int CNS_OfflineDays = 1;
        /// <summary>
        /// Created lazily by Instance, which also runs Read once on first access.
        /// </summary>
        private static LoginHelper _instance;
        public static LoginHelper Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new LoginHelper();
                    // Read runs right after construction, so later callers see a non-null LoginVo:
                    // a fresh object when the file is missing or unreadable.
                    _instance.Read();
                }
                return _instance;
            }
        }
        /// <summary>
        /// True from the guarded start of a Login call until its finally; while it is set, other
        /// Login calls return at once.
        /// </summary>
        private bool _isLogining = false;
        /// <summary>
        /// True while a background QR request is in flight, even after its caller has given up at
        /// the 10-second timeout.
        /// </summary>
        private bool _isRequestingQrcode = false;
        /// <summary>
        /// Incremented by each GetLoginQrcode call; only the call holding the latest value may set
        /// QrcodeVo.
        /// </summary>
        private int _qrcodeRequestVersion = 0;
        /// <summary>
        /// 微信登录信息
        /// </summary>
        public WxLoginRespVO LoginVo { get; private set; }
        /// <summary>
        /// 扫码登陆二维码
        /// </summary>
        public QrcodeRespVO QrcodeVo { get; private set; }
        /// <summary>
        /// Cached avatar path, computed on the first read after login and then reused even if
        /// LoginVo changes.
        /// </summary>
        private string _headImgFileName = null;
        public string HeadImgFileName
        {
            get
            {
                // Returns an empty string when not logged in, so LoginHandler must set IsLogin
                // before it reads this property.
                if (!IsLogin)
                {
                    return string.Empty;
                }
                if (_headImgFileName == null)
                {
                    // Creates the folder UsersDataPath/userId on first use; the avatar file is
                    // userId.png inside it.
                    string dataPath = Path.Combine(PathHelper.UsersDataPath, LoginVo.userId);
                    if (!Directory.Exists(dataPath))
                    {
                        Directory.CreateDirectory(dataPath);
                    }
                    _headImgFileName = Path.Combine(dataPath, LoginVo.userId + ".png");
                }
                return _headImgFileName;
            }
        }
        /// <summary>
        /// 是否已登录
        /// </summary>
        public bool IsLogin { get; private set; }
        /// <summary>
        /// 是否处于在线状态
        /// </summary>
        public bool IsOnline { get; private set; }
        /// <summary>
        /// 登录事件
        /// </summary>
        public event EventHandler OnLogin;
        /// <summary>
        /// 读取用户登录信息
        /// </summary>
        public void Read()
        {
            // The inner catch lets a missing or undecryptable file fall through to a fresh
            // LoginVo; the outer catch covers the device code lookup.
            try
            {
                try
                {
                    String filename = Path.Combine(PathHelper.UsersDataPath, CNS_LoginDataFile);
                    if (File.Exists(filename))
                    {
                        String encodingData = File.ReadAllText(filename, Encoding.UTF8);
                        if (!string.IsNullOrEmpty(encodingData))
                        {
                            // DESDecrypt returns null for text that is not Base64, while a wrong
                            // key or corrupt ciphertext can throw; that exception is logged by the
                            // inner catch.
                            String jsonData = DESDecrypt(encodingData, CNS_key, CNS_iv);
                            LoginVo = jsonData.DeserializeObject<WxLoginRespVO>();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Default.Error("读取用户信息失败", ex);
                }
                if (LoginVo == null)
                {
                    LoginVo = new WxLoginRespVO();
                }
                // status is reset to 0 and deviceCode recomputed on every load, so the stored
                // values of these two fields are never used; Login's offline shortcut tests for
                // this 0.
                LoginVo.status = 0;
                LoginVo.deviceCode = GetDeviceCode();
            }
            catch (Exception ex)
            {
                Logger.Default.Error("读取用户信息失败", ex);
            }
        }
        /// <summary>
        /// 保存其登录信息
        /// </summary>
        public void Save()
        {
            try
            {
                // Writes the whole LoginVo, including the offline flag and loginTime used by
                // Login's offline shortcut; a failure is only logged, so the next start may read
                // an older file.
                File.WriteAllText(Path.Combine(PathHelper.UsersDataPath, CNS_LoginDataFile), DESEncrypt(LoginVo.SerializeObject(), CNS_key, CNS_iv), Encoding.UTF8);
            }
            catch (Exception ex)
            {
                Logger.Default.Error("保存用户信息失败", ex);
            }
        }
        /// <summary>
        /// 触发登录事件
        /// </summary>
        private void OnLoginHandler()
        {
            // Subscriber exceptions are swallowed so a handler cannot fail the login that raised
            // the event.
            try
            {
                if (this.OnLogin != null)
                {
                    this.OnLogin(this, EventArgs.Empty);
                }
            }
            catch { }
        }
        /// <summary>
        /// 开始异步登录
        /// </summary>
        public void BeginLogin()
        {
            // Skips queuing while AsyncManager reports LoginInternal as running; Login has its own
            // guard for direct callers.
            if (AsyncManager.Instance.IsRunning(LoginInternal))
            {
                return;
            }
            AsyncManager.Instance.BeginInvoke(LoginInternal);
        }
        /// <summary>
        /// 内部登录方法
        /// </summary>
        /// <param name="context"></param>
        private void LoginInternal(Async.AsyncContext context)
        {
            Login();
        }
        /// <summary>
        /// 登录处理
        /// </summary>
        public void Login()
        {
            try
            {
                // Unlocked fast path; the check is repeated under _lockObj so that only one caller
                // sets _isLogining.
                if (IsLogin || _isLogining)
                {
                    return;
                }
                lock (_lockObj)
                {
                    if (IsLogin || _isLogining)
                    {
                        return;
                    }
                    _isLogining = true;
                }

                try
                {
                    // With no stored user the client stays a guest, and the QR code flows handle
                    // sign-in.
                    if (string.IsNullOrEmpty(LoginVo.userId))
                    {
                        LoginVo.status = LoginStatus.状态_访客登录;
                        return; //没有用户信息，退出
                    }
                    // Offline shortcut: a cached offline login is reused without a request when
                    // status is still Read's 0 and loginTime is neither in the future nor more
                    // than CNS_OfflineDays old. Example: saved 20 hours ago gives TotalDays of
                    // about 0.83, so it is reused; 30 hours gives 1.25, so the server is asked.
                    if (LoginVo.offline && LoginVo.status == 0 && LoginVo.loginTime <= DateTime.Now && (DateTime.Now - LoginVo.loginTime).TotalDays <= CNS_OfflineDays)
                    {
                        LoginVo.status = 1;
                        LoginHandler(LoginVo);
                        return;
                    }

                    Dictionary<string, string> query = new Dictionary<string, string>();
                    query["userId"] = HttpUtility.UrlEncode(LoginVo.userId);
                    query["deviceCode"] = HttpUtility.UrlEncode(LoginVo.deviceCode);
                    // Query values are URL-encoded here; headers come from GetHeader.
                    IRestResponse resp = ProxyManager.Instance.call("/weixin/login", RestSharp.Method.GET, query, GetHeader());
                    if (resp.StatusCode == HttpStatusCode.OK)
                    {
                        // Exceptions thrown in this block pass through the finally that clears
                        // _isLogining and end in the outer catch, which sets guest status and
                        // logs.
                        if (string.IsNullOrEmpty(resp.Content))
                        {
                            LoginVo.status = LoginStatus.状态_访客登录;
                            throw new Exception("登录接口调用失败，应答结果为空");
                        }
                        RespVO<WxLoginRespVO> data;
                        try
                        {
                            data = resp.Content.DeserializeObject<RespVO<WxLoginRespVO>>();
                        }
                        catch (Exception ex)
                        {
                            LoginVo.status = LoginStatus.状态_访客登录;
                            throw new Exception("登录接口调用失败，错误应答：" + resp.Content, ex);
                        }
                        if (data.code != 0 || data.data == null)
                        {
                            LoginVo.status = LoginStatus.状态_访客登录;
                            throw new Exception("登录接口调用失败，错误应答：" + resp.Content);
                        }
                        // Statuses not listed leave LoginVo unchanged.
                        switch (data.data.status)
                        {
                            case LoginStatus.状态_访客登录:
                            case LoginStatus.状态_扫码登录:
                                LoginVo.status = LoginStatus.状态_访客登录;
                                break;
                            case LoginStatus.状态_已登录:
                                // Server logins are stored with offline false, so after a restart
                                // they never qualify for the offline shortcut and are always
                                // confirmed with the server.
                                data.data.offline = false;
                                data.data.loginTime = DateTime.Now;
                                LoginHandler(data.data);
                                // Guest status after LoginHandler means it rejected the response
                                // for a null userId and left the old LoginVo in place.
                                if (LoginVo.status == LoginStatus.状态_访客登录)
                                {
                                    throw new Exception("登录失败，错误应答：" + resp.Content);
                                }
                                break;
                        }
                    }
                    else
                    {
                        LoginVo.status = LoginStatus.状态_访客登录;
                        Logger.Default.Error("登录失败:" + resp.StatusCode.ToString());
                    }
                }
                finally
                {
                    // Cleared on every exit from the block, including the early returns and the
                    // throws above.
                    _isLogining = false;
                }
            }
            catch (Exception ex)
            {
                LoginVo.status = LoginStatus.状态_访客登录;
                Logger.Default.Error("登录失败", ex);
            }
        }
        /// <summary>
        /// 离线登录
        /// </summary>
        /// <param name="verifyCode">验证码</param>
        public void OfflineLogin(string verifyCode)
        {
            // Compares with the id of the current QrcodeVo, ignoring case; an offline id is six
            // digits.
            if (string.IsNullOrEmpty(verifyCode) || !verifyCode.Equals(QrcodeVo.id, StringComparison.OrdinalIgnoreCase))
            {
                LoginVo.status = LoginStatus.状态_访客登录;
                return;
            }
            // Signs in a placeholder user with userId "0" flagged offline; LoginHandler saves it,
            // so after a restart Login's offline shortcut can reuse it within CNS_OfflineDays.
            LoginVo.status = LoginStatus.状态_已登录;
            LoginVo.nickname = "已登录";
            LoginVo.userId = "0";
            LoginVo.headImgUrl = "";
            LoginVo.offline = true;
            LoginVo.loginTime = DateTime.Now;
            LoginHandler(LoginVo);
        }
        /// <summary>
        /// 获取登录Qrcode
        /// </summary>
        public void GetLoginQrcode()
        {
            int currentRequestVersion;
            lock (_qrcodeRequestLock)
            {
                // Each call takes a new version before its request, and a call that is no longer
                // the latest when its response arrives discards it. Example: call A takes 1 and
                // call B takes 2 while A waits; A then sees 1 != 2 and returns without touching
                // QrcodeVo.
                currentRequestVersion = ++_qrcodeRequestVersion;
            }
            try
            {
                Dictionary<string, string> query = new Dictionary<string, string>();
                query["deviceCode"] = HttpUtility.UrlEncode(LoginVo.deviceCode);
                // Called outside _qrcodeRequestLock, because the request thread must take that
                // lock before it can report completion.
                IRestResponse resp = RequestLoginQrcode(query, GetHeader());
                lock (_qrcodeRequestLock)
                {
                    if (currentRequestVersion != _qrcodeRequestVersion)
                    {
                        return;
                    }
                    // A non-OK status falls back to an offline code. Empty or unparseable content
                    // or a rejected body throws instead, and the catch below does the same
                    // fallback if this call is still the latest.
                    if (resp.StatusCode == HttpStatusCode.OK)
                    {
                        if (string.IsNullOrEmpty(resp.Content))
                        {
                            LoginVo.status = LoginStatus.状态_访客登录;
                            throw new Exception("获取二维码接口调用失败，应答结果为空");
                        }
                        RespVO<QrcodeRespVO> data = null;
                        try
                        {
                            data = resp.Content.DeserializeObject<RespVO<QrcodeRespVO>>();
                        }
                        catch (Exception ex)
                        {
                            throw new Exception("获取二维码接口调用失败，错误应答：" + resp.Content, ex);
                        }
                        // Only a response with both a non-empty id and a non-empty url replaces
                        // QrcodeVo and sets IsOnline.
                        if (data == null || data.code != 0 || data.data == null || string.IsNullOrEmpty(data.data.id) || string.IsNullOrEmpty(data.data.url))
                        {
                            throw new Exception("获取二维码接口调用失败，错误应答：" + resp.Content);
                        }
                        QrcodeVo = data.data;
                        IsOnline = true;
                    }
                    else
                    {
                        OfflineBuildQrcode();
                        Logger.Default.ErrorFormat("获取二维码失败:{0},{1},{2}", resp.StatusCode, resp.ResponseStatus, resp.ErrorMessage);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Default.Error("获取在线二维码失败", ex);
                lock (_qrcodeRequestLock)
                {
                    // A superseded call must not overwrite the code built by the newer call.
                    if (currentRequestVersion == _qrcodeRequestVersion)
                    {
                        OfflineBuildQrcode();
                    }
                }
            }
        }

        /// <summary>
        /// Runs the QR request on a background thread and waits for it at most 10 seconds; only one
        /// request may be in flight at a time.
        /// </summary>
        private IRestResponse RequestLoginQrcode(Dictionary<string, string> query, Dictionary<string, string> headers)
        {
          lock (_qrcodeRequestLock)
          {
            // A second request while one is still running fails at once, so its caller builds an
            // offline code.
            if (_isRequestingQrcode)
            {
              throw new TimeoutException("上一二维码请求尚未完成，使用离线登录");
            }
            _isRequestingQrcode = true;
          }
          // completion is the monitor the worker pulses; completed, response and failure are
          // written by the worker and read here after the wait.
          object completion = new object();
          bool completed = false;
          IRestResponse response = null;
          Exception failure = null;
          Thread requestThread = new Thread(delegate ()
          {
            try
            {
              response = ProxyManager.Instance.call("/weixin/loginQrcode", RestSharp.Method.GET, query, headers);
            }
            catch (Exception ex)
            {
              failure = ex;
            }
            finally
            {
              // The in-flight flag is cleared by the worker, not by the waiter, so after a timeout
              // it stays set until the slow request really ends.
              lock (_qrcodeRequestLock)
              {
                _isRequestingQrcode = false;
              }
              lock (completion)
              {
                completed = true;
                Monitor.PulseAll(completion);
              }
            }
          });
          // Runs as a background thread, so a hung request does not keep the process alive.
          requestThread.IsBackground = true;
          try
          {
            requestThread.Start();
          }
          catch
          {
            // If the thread never starts, its finally never runs, so the flag is cleared here.
            lock (_qrcodeRequestLock)
            {
              _isRequestingQrcode = false;
            }
            throw;
          }
          lock (completion)
          {
            // Checking completed before waiting covers a worker that finished before this lock was
            // taken, whose pulse would otherwise be missed.
            if (!completed)
            {
              Monitor.Wait(completion, 10000);
            }
            if (!completed)
            {
              // The wait returned without completion, so the 10000 ms timeout expired.
              throw new TimeoutException("获取在线二维码超过10秒，使用离线登录");
            }
          }
          if (failure != null)
          {
            // A worker exception is rethrown, wrapped, on the caller's thread.
            throw new InvalidOperationException("获取在线二维码失败", failure);
          }
          return response;
        }
        /// <summary>
        /// 约定时间内不扫码，则延长更新《尝试登录》更新时间
        /// 扫码之后 给服务端发送 扫码状态 并 传递修改后的设备码
        /// </summary>
        public void TryLogin()
        {
            try
            {
                Dictionary<string, string> query = new Dictionary<string, string>();
                // Polls with the current QrcodeVo.id, so GetLoginQrcode must have run first.
                query["id"] = HttpUtility.UrlEncode(QrcodeVo.id);
                IRestResponse resp = ProxyManager.Instance.call("/weixin/tryLogin", RestSharp.Method.GET, query, GetHeader());
                if (resp.StatusCode == HttpStatusCode.OK)
                {
                    // A parse error or a null result throws, here or on the next line, and ends in
                    // the catch below with guest status.
                    var data = SimpleJson.DeserializeObject<RespVO<WxLoginRespVO>>(resp.Content);
                    if (data.code != 0 || data.data == null)
                    {
                        LoginVo.status = LoginStatus.状态_访客登录;
                        throw new Exception("尝试登录接口调用失败，错误应答：" + resp.Content);
                    }
                    switch (data.data.status)
                    {
                        // The code was scanned but not yet confirmed: only the status changes, and
                        // LoginVo stays as it is.
                        case LoginStatus.状态_扫码登录:
                            LoginVo.status = LoginStatus.状态_扫码登录;
                            break;
                        case LoginStatus.状态_已登录:
                            data.data.offline = false;
                            data.data.loginTime = DateTime.Now;
                            LoginHandler(data.data);

                            if (LoginVo.status == LoginStatus.状态_访客登录)
                            {
                                throw new Exception("登录失败，错误应答：" + resp.Content);
                            }
                            break;
                        case LoginStatus.状态_访客登录:
                        // Any status not listed is treated as guest.
                        default:
                            LoginVo.status = LoginStatus.状态_访客登录;
                            break;
                    }
                }
                else
                {
                    LoginVo.status = LoginStatus.状态_访客登录;
                    Logger.Default.Error("尝试登录调用失败:" + resp.StatusCode.ToString());
                }
            }
            catch (Exception ex)
            {
                LoginVo.status = LoginStatus.状态_访客登录;
                Logger.Default.Error("尝试登录调用失败", ex);
            }
        }
        /// <summary>
        /// 构建离线二维码
        /// </summary>
        private void OfflineBuildQrcode()
        {
            // Built locally when the online code cannot be obtained; IsOnline false marks it as
            // offline.
            IsOnline = false;
            QrcodeVo = new QrcodeRespVO();
            // Six-digit id from NextSecureInt(100, 999999), i.e. 100 to 999998, zero-padded so
            // that 4217 becomes "004217"; it must be set, together with deviceCode, before
            // GetVerifyCode reads both below.
            QrcodeVo.id = NextSecureInt(100, 999999).ToString().PadLeft(6, '0');
            QrcodeVo.deviceCode = LoginVo.deviceCode;
            // The URL carries the device code, version 1, the encrypted verify code and the id
            // length 6; OfflineLogin later checks the code typed back against this id.
            QrcodeVo.url = string.Format("{0}/weixin/offlineLogin?deviceCode={1}&version={2}&verifyCode={3}&verifyCodeLength={4}", CNS_WxLoginUrl, HttpUtility.UrlEncode(LoginVo.deviceCode), 1, HttpUtility.UrlEncode(GetVerifyCode(QrcodeVo)), 6);
        }

        /// <summary>
        /// 生成安全随机数
        /// </summary>
        private static int NextSecureInt(int minValue, int maxValue)
        {
            byte[] bytes = new byte[4];
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(bytes);
            }
            // The result lies in [minValue, maxValue), so the upper bound is exclusive. Example
            // for (100, 999999): range is 999899, and a random 1234567 gives 1234567 % 999899 =
            // 234668, plus 100 = 234768.
            uint range = (uint)(maxValue - minValue);
            return minValue + (int)(BitConverter.ToUInt32(bytes, 0) % range);
        }

        /// <summary>
        /// 获取请求头
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, string> GetHeader()
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            try
            {
                // Any exception keeps the headers set so far and drops the rest; callers still
                // send that partial dictionary.
                dic["tormetro_version"] = HttpUtility.UrlEncode(AppHelper.AppVersion.ToString());
                dic["system_version"] = HttpUtility.UrlEncode(AppHelper.AcadInfo.SystemVersion);
                dic["cad_version"] = HttpUtility.UrlEncode(AppHelper.AcadInfo.AcadVersion);
                dic["cad_bit"] = HttpUtility.UrlEncode(AppHelper.AcadInfo.AcadBit);
                dic["computer_name"] = HttpUtility.UrlEncode(AppHelper.ComputerName);
                dic["mac"] = HttpUtility.UrlEncode(AppHelper.Mac);
            }
            catch {
            }
            return dic;
        }
        /// <summary>
        /// 处理登录
        /// </summary>
        /// <param name="respVO"></param>
        private void LoginHandler(WxLoginRespVO respVO)
        {
            if (respVO.userId == null)
            {
                LoginVo.status = LoginStatus.状态_访客登录;
                return;
            }

            // Computed before LoginVo is replaced, by comparing the old and new avatar URLs.
            bool needDownHead = LoginVo.headImgUrl != respVO.headImgUrl;
            LoginVo = respVO;
            // IsLogin must be true before HeadImgFileName and DownloadHeadImg are used, because
            // both return early otherwise.
            IsLogin = true;
            Save();
            // Downloads when the URL changed or the avatar file is missing.
            if (needDownHead || !File.Exists(this.HeadImgFileName))
            {
                DownloadHeadImg();
            }
            OnLoginHandler();
        }
        /// <summary>
        /// 下载头像
        /// </summary>
        private void DownloadHeadImg()
        {
            if (!IsLogin)
            {
                return;
            }
            try
            {
                if (LoginVo != null && !string.IsNullOrEmpty(LoginVo.headImgUrl))
                {
                    // Downloads to a temporary file first so a failed download leaves the existing
                    // avatar untouched; the temporary file is deleted in every case.
                    String tempFile = Path.GetTempFileName();
                    try
                    {
                        using (WebClient wc = new WebClient())
                        {
                            wc.DownloadFile(LoginVo.headImgUrl, tempFile);
                            UtilityHelper.CopyFile(tempFile, this.HeadImgFileName, true, 5);
                        }
                    }
                    finally
                    {
                        if (File.Exists(tempFile))
                        {
                            UtilityHelper.DeleteFile(tempFile, false, 5);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Default.Error(string.Format("下载头像失败:{0}", LoginVo.headImgUrl == null ? "" : LoginVo.headImgUrl), ex);
            }
        }
        /// <summary>
        /// 获取校验码
        /// </summary>
        /// <param name="qrcodeVo"></param>
        /// <returns></returns>
        private string GetVerifyCode(QrcodeRespVO qrcodeVo)
        {
            // The plain text is the id, a timestamp, then "-" and the device code: id "004217",
            // timestamp T and device D give "004217T-D". It is RSA-encrypted with
            // CNS_VerifyCode_PublicKey after RSAKeyConvert turns that key into .NET form.
            String verifyCodeStr = string.Format("{0}{1}-{2}", qrcodeVo.id, UtilityHelper.GetTimeStamp(), qrcodeVo.deviceCode);
            return RSACryption.RSAEncrypt(RSAKeyConvert.RSAPublicKeyJava2DotNet(CNS_VerifyCode_PublicKey), Encoding.UTF8.GetBytes(verifyCodeStr));
        }
        /// <summary>
        /// 获取设备码
        /// </summary>
        /// <returns></returns>
        private static String GetDeviceCode()
        {
            // Takes the first non-empty value of four machine identifiers, in this order; the
            // result can still be null or empty if all four are.
            String code = UtilityHelper.GetComUuid();
            if (string.IsNullOrEmpty(code))
            {
                code = UtilityHelper.GetDiskSerialNumber();
            }
            if (string.IsNullOrEmpty(code))
            {
                code = UtilityHelper.GetDiskVolumeSerialNumber();
            }
            if (string.IsNullOrEmpty(code))
            {
                code = UtilityHelper.GetWindowsMachineGuid();
            }
            return code;
        }
        /// <summary>
        /// DES加密
        /// </summary>
        public static string DESEncrypt(string data, string key, string iv)
        {
            // DES needs an 8-byte key and IV; both strings are taken as ASCII bytes, and the
            // provider's default CBC mode with PKCS7 padding applies.
            byte[] byKey = ASCIIEncoding.ASCII.GetBytes(key);
            byte[] byIV = ASCIIEncoding.ASCII.GetBytes(iv);

            DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider();

            MemoryStream ms = new MemoryStream();
            CryptoStream cst = new CryptoStream(ms, cryptoProvider.CreateEncryptor(byKey, byIV), CryptoStreamMode.Write);

            // StreamWriter writes UTF-8 text, and FlushFinalBlock must come after the flush so the
            // padded last block reaches ms.
            StreamWriter sw = new StreamWriter(cst);
            sw.Write(data);
            sw.Flush();
            cst.FlushFinalBlock();
            sw.Flush();
            // GetBuffer can be longer than the data, so only Length bytes are encoded.
            return Convert.ToBase64String(ms.GetBuffer(), 0, (int)ms.Length);
        }
        /// <summary>
        /// DES解密
        /// </summary>
        public static string DESDecrypt(string data, string key, string iv)
        {
            byte[] byKey = System.Text.ASCIIEncoding.ASCII.GetBytes(key);
            byte[] byIV = System.Text.ASCIIEncoding.ASCII.GetBytes(iv);

            byte[] byEnc;
            try
            {
                // Input that is not Base64 returns null instead of throwing; a wrong key or
                // damaged ciphertext can still throw from ReadToEnd.
                byEnc = Convert.FromBase64String(data);
            }
            catch
            {
                return null;
            }

            DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider();
            MemoryStream ms = new MemoryStream(byEnc);
            CryptoStream cst = new CryptoStream(ms, cryptoProvider.CreateDecryptor(byKey, byIV), CryptoStreamMode.Read);
            StreamReader sr = new StreamReader(cst);
            return sr.ReadToEnd();
        }
    }
}
