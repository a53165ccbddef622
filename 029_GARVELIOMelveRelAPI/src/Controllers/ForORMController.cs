/*
 * Serves an outside client with image, project tree, open, edit, locate and status calls under
 * MelveRel/ForORM/{action}, plus a lookup of this machine's IP and MAC address. Most actions log a
 * start and an end entry through APISysLog and pass the work to the DataAcquisitionService
 * singleton. Empty results become a 404 and exceptions a 500 that carries the message. The private
 * helpers gather network identity from DNS, the interface list, WMI and the Windows registry.
 */
using Microsoft.AspNetCore.Mvc;
using System;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using GARVELIO.MelveRel.ORM;
using GARVELIO.MelveRel.API.Controllers;

namespace GARVELIO.MelveRel.API.Controllers
{
    [Route("MelveRel/[controller]/[action]")]
    [ApiController]
    public class ForORMController : ControllerBase
    {
        /// <summary>
        /// 获取图图片
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public async Task<IActionResult> GetImage(string diagramId)
        {
            APISysLog.Output(APILogType.Info, "start--GetImage");

            try
            {
                var byteData = await DataAcquisitionService.Instance().GetImageOfDiagram(diagramId);

                // Both a null and a zero-length array count as missing. Found bytes are sent as
                // image/png.
                if (byteData == null || byteData.Length == 0)
                {
                    APISysLog.Output(APILogType.Error, $"未找到图片数据，diagramId: {diagramId}");
                    return NotFound($"未找到ID为 {diagramId} 的图片");
                }
                APISysLog.Output(APILogType.Info, "end--GetImage");
                return File(byteData, "image/png");
            }
            catch (Exception ex)
            {
                APISysLog.Output(APILogType.Error, $"GetImage 错误: {ex.Message}");
                return StatusCode(500, "获取图片时发生错误");
            }
        }

        /// <summary>
        /// 获取图片文件
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public async Task<IActionResult> GetImageFiles(string diagramIds)
        {
            APISysLog.Output(APILogType.Info, "start--GetImageFiles");

            try
            {
                var data = await DataAcquisitionService.Instance().GetImageFiles(diagramIds);

                // The service returns all requested image files as one string. Null or empty gives
                // a 404; anything else is sent as UTF-8 plain text.
                if (string.IsNullOrEmpty(data))
                {
                    APISysLog.Output(APILogType.Error, "未获取到图片文件数据");
                    return NotFound("未找到图片文件数据");
                }
                Console.WriteLine("工程图片获取成功.");
                APISysLog.Output(APILogType.Info, "end--GetImageFiles");
                return Content(data, "text/plain", Encoding.UTF8);
            }
            catch (Exception ex)
            {
                APISysLog.Output(APILogType.Error, $"GetImageFiles 错误: {ex.Message}");
                return StatusCode(500, "获取图片文件时发生错误");
            }
        }

        /// <summary>
        /// 获取工程数据
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public  IActionResult tree(string projectId)
        {
            APISysLog.Output(APILogType.Info, "start--tree");
            try
            {
                // This is a synchronous call. The returned string is passed through as JSON
                // without being parsed or checked for emptiness.
                var data =  DataAcquisitionService.Instance().GetProjectModelForORM(projectId);
                APISysLog.Output(APILogType.Info, "end--tree");
                
                Console.WriteLine("工程数据获取成功.");
                return Content(data, "application/json", Encoding.UTF8);
            }
            catch (Exception ex)
            {
                APISysLog.Output(APILogType.Error, $"OpenMelveRelPro 错误: {ex.Message}");
                return StatusCode(500, $"工程数据获取失败: {ex.Message}");
            }
        }

        /// <summary>
        /// 打开工程
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public async Task<IActionResult> OpenMelveRelPro(string openPath)
        {
            APISysLog.Output(APILogType.Info, "start--OpenQualeraPro");
            try
            {
                // This is the same service call as DataController.OpenMelveRelProject, but the
                // path comes from the query string and the result is returned raw as JSON, not
                // wrapped in an OrmReqResult.
                var data = await DataAcquisitionService.Instance().OpenProject(openPath, string.Empty, string.Empty);
                Console.WriteLine("工程打开成功.");
                APISysLog.Output(APILogType.Info, "end--OpenQualeraPro");
                return Content(data, "application/json", Encoding.UTF8);
            }
            catch (Exception ex)
            {
                APISysLog.Output(APILogType.Error, $"OpenMelveRelPro 错误: {ex.Message}");
                return StatusCode(500, $"打开工程失败: {ex.Message}");
            }
        }

        /// <summary>
        ///  编辑工程
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public async Task<IActionResult> editPro(string projectId, string dataId, string token, string documentId = "", string uuid = "")
        {
            APISysLog.Output(APILogType.Info, "start--editPro");
            try
            {
                // The argument order differs from this method's parameter order: documentId and
                // uuid come before token. Both optional ids default to empty strings.
                var data = await DataAcquisitionService.Instance().EditData(projectId, dataId, documentId, uuid, token);

                if (String.IsNullOrEmpty(data))
                {
                    APISysLog.Output(APILogType.Error, "编辑操作未返回结果");
                    return NotFound("操作未完成");
                }
                Console.WriteLine("数据定位成功.");
                APISysLog.Output(APILogType.Info, "end--editPro");
                return Content(data, "text/plain", Encoding.UTF8);
            }
            catch (Exception ex)
            {
                APISysLog.Output(APILogType.Error, $"editPro 错误: {ex.Message}");
                return StatusCode(500, $"编辑操作失败: {ex.Message}");
            }
        }

        /// <summary>
        /// 获取IP、MAC
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public IActionResult GetIpAndMAC(string token)
        {
            APISysLog.Output(APILogType.Info, "start--GetIpAndMAC");
            try
            {
                string macAddress = string.Empty;
                string localIp = string.Empty;

                // The helper may return an empty string, and that still becomes macAddress.
                var result = GetLocalMachineMac();
                var mac = new System.Collections.Generic.List<string>() { result };
                if (mac.Count > 0)
                {
                    macAddress = mac[0];
                }

                // When GetLocalIP yields nothing, the first IPv4 address in the DNS host entry is
                // used instead, so localIp can still end up empty.
                var ips = GetLocalIP();
                if (ips.Count > 0)
                {
                    localIp = ips[0];
                }
                else
                {
                    // 尝试其他方式获取IP
                    IPAddress[] addressList = Dns.GetHostEntry(Dns.GetHostName()).AddressList;
                    foreach (IPAddress ip in addressList)
                    {
                        if (ip.AddressFamily == AddressFamily.InterNetwork)
                        {
                            localIp = ip.ToString();
                            break;
                        }
                    }
                }
                OrmReqResult ormResult = new OrmReqResult();
                // Code 100 marks failure. Code 200 with data such as mac:...;ip:... is set only
                // when both values were found. In either case the HTTP status is 200.
                ormResult.code = 100;
                if (!string.IsNullOrEmpty(macAddress) && !string.IsNullOrEmpty(localIp))
                {
                    ormResult.code = 200;
                    ormResult.data = "mac:" + macAddress + ";ip:" + localIp;
                }
                else
                {
                    ormResult.message = "Ip、MAC地址获取失败.";
                }
                Console.WriteLine("IpMAC获取成功.");
                APISysLog.Output(APILogType.Info, "end--GetIpAndMAC");
                return Ok(ormResult);
            }
            catch (Exception ex)
            {
                APISysLog.Output(APILogType.Error, $"GetIpAndMAC 错误: {ex.Message}");
                // An unexpected error returns HTTP 500 with an OrmReqResult whose code is also
                // 500.
                return StatusCode(500, new OrmReqResult()
                {
                    code = 500,
                    message = "获取IP和MAC地址时发生错误: " + ex.Message
                });
            }
        }

        /// <summary>
        /// 心跳保活
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public IActionResult ping()
        {
            APISysLog.Output(APILogType.Info, "start--ping");

            APISysLog.Output(APILogType.Info, "end--ping");
            // This does no work beyond logging and always answers true, so it only shows that the
            // API is up.
            return Ok(true);
        }

        /// <summary>
        /// 检查工程是否已启动
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public IActionResult isStart(string path)
        {
            APISysLog.Output(APILogType.Error, "start--isStart");
            try
            {
                // Whatever IsStartProject reports for the path is serialized as the response body.
                var isStart = DataAcquisitionService.Instance().IsStartProject(path);
                APISysLog.Output(APILogType.Info, "end--isStart");
                return Ok(isStart);
            }
            catch (Exception ex)
            {
                APISysLog.Output(APILogType.Error, $"isStart 错误: {ex.Message}");
                return StatusCode(500, $"检查项目启动状态时发生错误: {ex.Message}");
            }
        }

        #region 工具方法

        /// <summary>
        /// 获得本地 IP
        /// </summary>
        /// <returns></returns>
        private System.Collections.Generic.List<string> GetLocalIP()
        {
            // Returns at most one address. With a single DNS address, that address is taken
            // whatever its family; with none, the list stays empty. With several, WMI picks the
            // first IP-enabled adapter address that is among the DNS addresses, belongs to an
            // adapter with a default gateway, and has a MAC longer than six characters. Any
            // exception, or no match, gives an empty list.
            var ips = new System.Collections.Generic.List<string>();
            System.Collections.Generic.List<string> addressList = new System.Collections.Generic.List<string>();
            try
            {
                foreach (IPAddress _ip in Dns.Resolve(Dns.GetHostName()).AddressList)
                {
                    addressList.Add(_ip.ToString());
                }
                if (addressList.Count() == 1)
                {
                    ips.Add(addressList[0].ToString());
                    return ips;
                }
                else if (addressList.Count() == 0)
                {
                    return ips;
                }
                else
                {
                    //获取所有网卡信息
                    ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
                    ManagementObjectCollection col = mc.GetInstances();

                    foreach (ManagementObject mo in col)
                    {
                        if (Convert.ToBoolean(mo["ipEnabled"]))
                        {
                            foreach (string ip in (string[])mo["IPAddress"])
                            {
                                if (addressList.Contains(ip)
                                    && mo["DefaultIPGateway"] is string[] gateways && gateways.Length > 0)
                                {
                                    //取此ip的物理地址
                                    string mac = mo["MacAddress"].ToString().Replace(":", "").Replace("-", "");
                                    // Colons and dashes are stripped first, so the length test
                                    // counts only the address characters.
                                    if (!string.IsNullOrEmpty(mac) && mac.Length > 6)
                                    {
                                        ips.Add(ip);
                                        return ips;
                                    }
                                }

                            }
                        }
                    }
                }
            }
            catch
            {
                return ips;
            }
            return ips;
        }

        /// <summary>
        /// 获取本机MAC地址
        /// </summary>
        /// <returns></returns>
        private string GetLocalMachineMac()
        {
            // First tries the registry-backed lookup, then any interface with a non-empty address.
            // At the end, a bare 12-digit result is reformatted into dash-separated pairs.
            string macAddress = "";
            try
            {
                // 获取所有网络接口
                NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();

                foreach (NetworkInterface ni in interfaces)
                {
                    // 查找以太网接口（排除虚拟接口）
                    if (ni.NetworkInterfaceType.ToString().Equals("Ethernet"))
                    {
                        // 获取注册表中的物理地址
                        string regPath = @"SYSTEM\CurrentControlSet\Control\Network\{4D36E972-E325-11CE-BFC1-08002BE10318}\" + ni.Id + @"\Connection";
                        // The Connection subkey under the network adapter class holds the
                        // adapter's PnpInstanceID. Only interfaces of type Ethernet are checked,
                        // and a missing key skips the interface.
                        Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regPath, false);

                        if (key != null)
                        {
                            string pnpInstanceId = key.GetValue("PnpInstanceID", "").ToString();
                            int mediaSubType = Convert.ToInt32(key.GetValue("MediaSubType", 0));

                            // 检查PNPInstanceID以确定是否为真实网卡
                            if (pnpInstanceId.Length > 3 && pnpInstanceId.Substring(0, 3) == "PCI")
                            {
                                // The first adapter whose PnpInstanceID begins with PCI is used.
                                // PhysicalAddress.ToString gives 12 hex digits without separators,
                                // for example 001A2B3C4D5E.
                                macAddress = ni.GetPhysicalAddress().ToString().Trim();
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any registry or interface error throws away a partial result, so the fallback
                // below runs.
                macAddress = "";
            }
            // 如果前面方法失败，尝试备用方法
            if (string.IsNullOrEmpty(macAddress))
            {
                try
                {
                    NetworkInterface[] allInterfaces = NetworkInterface.GetAllNetworkInterfaces();

                    foreach (NetworkInterface adapter in allInterfaces)
                    {
                        // BitConverter.ToString gives dash-separated pairs such as
                        // 00-1A-2B-3C-4D-5E. An interface with no address bytes gives an empty
                        // string and is skipped.
                        string physicalAddress = BitConverter.ToString(adapter.GetPhysicalAddress().GetAddressBytes());

                        if (!string.IsNullOrEmpty(physicalAddress))
                        {
                            macAddress = physicalAddress;
                            break;
                        }
                    }
                }
                catch (Exception)
                {
                    // 保持macAddress为空
                }
            }
            // Only a 12-character result is reformatted: 001A2B3C4D5E becomes 00-1A-2B-3C-4D-5E.
            // The fallback's already-dashed 17-character form passes through unchanged.
            if (!string.IsNullOrEmpty(macAddress) && macAddress.Length == 12)
            {
                string pattern = string.Concat(Enumerable.Repeat("([a-fA-F0-9]{2})", 6));
                string replacement = "$1-$2-$3-$4-$5-$6";
                macAddress = System.Text.RegularExpressions.Regex.Replace(macAddress, pattern, replacement);
            }
            return macAddress;
        }

        #endregion

        /// <summary>
        /// 定位数据
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="diagram"></param>
        /// <returns></returns>
        [HttpGet]
        public IActionResult LocateDiagram(string projectId, string diagram)
        {
            APISysLog.Output(APILogType.Info, "start--locate");
            try
            {
                // The service returns the located ids as one string. Null or empty gives a 404;
                // anything else is sent as UTF-8 plain text.
                string? dataIds = DataAcquisitionService.Instance().LocateData(projectId, diagram);

                if (string.IsNullOrEmpty(dataIds))
                {
                    APISysLog.Output(APILogType.Error, "定位操作未返回结果");
                    return NotFound("定位操作未完成");
                }
                Console.WriteLine("数据定位成功.");
                APISysLog.Output(APILogType.Info, "end--locate");
                return Content(dataIds, "text/plain", Encoding.UTF8);
            }
            catch (Exception ex)
            {
                APISysLog.Output(APILogType.Error, $"LocateDiagram 错误: {ex.Message}");
                return StatusCode(500, $"数据定位失败: {ex.Message}");
            }
        }
    }
}
