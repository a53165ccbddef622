/*
 * Exchanges requirement data between the open model and a remote requirements server over HTTP,
 * and turns the server's requirement tree into model items. Most calls read the server address and
 * a token from ORMProxy.Instance(). They sort a response by looking for "success" or "error" in
 * its body, and many report failures through SysMessageBox and return null, false or an empty
 * string. ImportReqItems and RefreshReqItems walk the flat itemdata list through parentId, build
 * one Requirement item per node of type "0" or "1", and then add typed links from relationGroup;
 * the server id kept in each item's "reqID" property is what matches nodes, parents and links
 * across calls. SubmitProject uploads an image of each diagram to get a file id, then posts the
 * whole model view, and on success empties the document and uuid lists the proxy holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Threading;
using Microsoft.Win32;
using RestSharp;
using MelveRel.AppFrame.Abstraction;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using Comment = GARVELIO.MelveRel.UMLSyntax.CommonStructure.Comment;
using System.Net;
using System.Net.Sockets;
using System.Management;
using System.Threading.Tasks;
using System.Text;
using System.IO;
using GARVELIO.MelveRel.PubControl;
using Newtonsoft.Json;

namespace GARVELIO.MelveRel.ORM
{
    /// <summary>
    /// Has only static members and no fields of its own; the shared state (server address, both
    /// tokens, the uuid and document id lists, the IsOnlyNeed flag) lives on ORMProxy.Instance().
    /// </summary>
    public class ORMService
    {
        #region HTTP调用

        /// <summary>
        /// Reads the document list with a blocking GET. The token goes out twice, once as a Bearer
        /// Authorization header and once as a plain "token" header.
        /// </summary>
        public static Root GetDocuments()
        {
            string url = ORMProxy.Instance().url + "/api/qualera/getData";
            System.Net.WebClient wc = new System.Net.WebClient();
            wc.Headers.Add("Authorization", "Bearer " + ORMProxy.Instance().token);
            wc.Headers.Add("Accept-Acl-Enable", "true");
            wc.Headers.Add("token", ORMProxy.Instance().token);

            // WebClient throws a WebException for an HTTP error status, so the "error" branch
            // below only sees bodies that came back with a success status.
            System.IO.Stream stream = wc.OpenRead(url);
            System.IO.StreamReader streamReader = new System.IO.StreamReader(stream, System.Text.Encoding.UTF8);
            string source = streamReader.ReadToEnd();
            stream.Close();
            streamReader.Close();

            // The branch is picked by a substring test on the raw body before any parsing. Any
            // body with "success" anywhere takes this path, and a body with neither word returns
            // null with nothing shown.
            if (source.Contains("success"))
            {
                Root documents = JsonConvert.DeserializeObject<Root>(source);
                // A false success flag shows the server's message, or a fixed failure text when
                // that message is empty, and then falls through to return null.
                if (documents != null && documents.success)
                {
                    return documents;
                }
                else
                {
                    if (!string.IsNullOrEmpty(documents.message))
                    {
                        SysMessageBox.Show(documents.message, "提示");
                    }
                    else
                    {
                        SysMessageBox.Show("导入文件失败", "提示");
                    }
                }
            }
            else if (source.Contains("error"))
            {
                // A body without "success" but with "error" is read as an OAuth-style error
                // object, and its error_description is shown.
                ORMErrorResult errorResult = JsonConvert.DeserializeObject<ORMErrorResult>(source);
                if (errorResult != null)
                {
                    SysMessageBox.Show(errorResult.error_description, "提示");
                }
            }

            return null;
        }

        /// <summary>
        /// 获取基线事务文档
        /// </summary>
        /// <returns></returns>
        public static string GetReqif(string documentId)
        {
            // Posts the document id as a JSON body and expects a result whose data field carries
            // the ReqIF file encoded in Base64.
            string lineUrl = ORMProxy.Instance().url + "/api/item/exportLineReqif";
            System.Net.WebClient wc = new System.Net.WebClient();
            wc.Headers.Add("Authorization", "Bearer " + ORMProxy.Instance().token);

            // The id is placed into the JSON text without escaping, so it must contain no double
            // quote or backslash for the body to stay valid JSON.
            string parameter = "{\"docId\":\"" + documentId + "\"}";
            byte[] postBytes = Encoding.UTF8.GetBytes(parameter);
            wc.Headers.Add("Content-Type", "application/json");
            wc.Headers.Add("ContentLength", postBytes.Length.ToString());
            // UploadData sends the bytes with the given verb and blocks until the whole response
            // has arrived; an HTTP error status throws a WebException.
            byte[] revBytes = wc.UploadData(lineUrl, "post", postBytes);
            string revString = Encoding.UTF8.GetString(revBytes);
            OrmReqResult response = JsonConvert.DeserializeObject<OrmReqResult>(revString);

            // A failed result returns null without showing any message, unlike the other calls in
            // this region.
            if (response.success)
            {
                // The payload is Base64. Its bytes are saved as they are (a byte-order mark of the
                // file included) to TempData/<documentId>.reqif, overwriting any earlier copy, and
                // that path is returned.
                byte[] bytes = Convert.FromBase64String(response.data);
                string url = Path.Combine(Global.LocalConfigPath, "TempData", documentId + ".reqif");
                File.WriteAllBytes(url, bytes);
                return url;
            }

            return null;
        }

        /// <summary>
        /// 获取事务文档的关系格式json
        /// </summary>
        /// <returns></returns>
        public static string GetReqDocCode(string docId)
        {
            // Hits the same export endpoint as GetReqif, but with GET and docId in the query
            // string. It returns the data string as received, with no Base64 decoding and no file
            // written.
            var client = new RestClient($"{ORMProxy.Instance().url}/api/item/exportLineReqif?docId={docId}");
            client.Timeout = -1;
            var request = new RestRequest(Method.GET);
            request.AddHeader("Authorization", "Bearer " + ORMProxy.Instance().token);
            IRestResponse response = client.Execute(request);
            if (response != null)
            {
                // Sorts the response the same way as GetDocuments, with its own fallback text when
                // the message is empty.
                if (response.Content.Contains("success"))
                {
                    OrmReqResult orm = JsonConvert.DeserializeObject<OrmReqResult>(response.Content);
                    if (orm != null && orm.success)
                    {
                        return orm.data;
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(orm.message))
                        {
                            SysMessageBox.Show(orm.message, "提示");
                        }
                        else
                        {
                            SysMessageBox.Show("获取基线失败", "提示");
                        }
                    }
                }
                else if (response.Content.Contains("error"))
                {
                    ORMErrorResult errorResult = JsonConvert.DeserializeObject<ORMErrorResult>(response.Content);
                    if (errorResult != null)
                    {
                        SysMessageBox.Show(errorResult.error_description, "提示");
                    }
                }
            }

            return null;
        }

        public static Requirements GetReqItems(string docId)
        {
            // Fetches a document's item tree as JSON and returns ORMRequirements.data.
            var client = new RestClient($"{ORMProxy.Instance().url}/api/item/getLineItemJson?docId={docId}");
            client.Timeout = -1;
            var request = new RestRequest(Method.GET);
            request.AddHeader("Authorization", "Bearer " + ORMProxy.Instance().token);
            IRestResponse response = client.Execute(request);

            if (response != null)
            {
                // Any non-empty body is deserialized and its data returned without checking a
                // success flag. Only an empty body shows the failure message.
                if (!string.IsNullOrEmpty(response.Content))
                {
                    ORMRequirements orm = JsonConvert.DeserializeObject<ORMRequirements>(response.Content);
                    return orm.data;
                }
                else
                {
                    SysMessageBox.Show("需求条目获取失败", "提示");
                }
            }

            return null;
        }

        public static string DownloadDoc(string docId)
        {
            // This request carries no Authorization header. Only the body of a successful response
            // is written to the file.
            var client = new RestClient($"{ORMProxy.Instance().url}/api/filesSys/downloadFile?file_id={docId}");
            client.Timeout = -1;
            var request = new RestRequest(Method.GET);
            IRestResponse response = client.Execute(request);

            if (response != null && response.IsSuccessful)
            {
                // The body is written as text with Encoding.UTF8, so the writer puts a byte-order
                // mark first. The path TempData/<docId>.reqif is the same one GetReqif uses, so
                // for the same id either call replaces what the other wrote.
                string url = Path.Combine(Global.LocalConfigPath, "TempData", docId + ".reqif");
                StreamWriter sw = new StreamWriter(url, false, Encoding.UTF8);
                sw.Write(response.Content);
                sw.Close();
                sw.Dispose();
                return url;
            }

            return null;
        }

        public static string Login(string url, string account, string password)
        {
            // Asks for an OAuth 2 token with the password grant. The fields go out as a
            // form-encoded POST body to the url passed in, not to the proxy's address.
            var client = new RestClient($"{url}/oauth/token");
            client.Timeout = -1;
            var request = new RestRequest(Method.POST);
            request.AddParameter("grant_type", "password");
            request.AddParameter("username", account);
            request.AddParameter("password", password);
            request.AddParameter("client_id", "YOUR_CLIENT_ID");
            request.AddParameter("client_secret", "YOUR_CLIENT_SECRET");

            IRestResponse response = client.Execute(request);
            // Only a body containing "access_token" is parsed. Anything else, a rejected login
            // included, returns null without a message, so reporting is left to the caller.
            if (response != null && response.Content.Contains("access_token"))
            {
                ORMLoginResult result = JsonConvert.DeserializeObject<ORMLoginResult>(response.Content);
                if (result != null)
                {
                    // The token is returned but not stored on ORMProxy, which is where the other
                    // calls read it from.
                    return result.access_token;
                }
            }

            return null;
        }

        /// <summary>
        /// Sends a file as a multipart POST. fileName becomes the name of the form field, and the
        /// content is read from filePath.
        /// </summary>
        public static void UploadFile(string filePath, string fileName)
        {
            var client = new RestClient($"{ORMProxy.Instance().url}/api/item/importLineReqif");
            client.Timeout = -1;
            var request = new RestRequest(Method.POST);
            request.AddHeader("Authorization", "Bearer " + ORMProxy.Instance().token);
            request.AddFile(fileName, filePath);

            IRestResponse response = client.Execute(request);

            if (response != null)
            {
                // On success a confirmation is shown. With a false flag the server message is
                // shown only when it is non-empty; otherwise nothing is shown, and because the
                // method returns void the caller gets no sign of the failure.
                if (response.Content.Contains("success"))
                {
                    OrmReqResult result = JsonConvert.DeserializeObject<OrmReqResult>(response.Content);
                    if (result != null && result.success)
                    {
                        SysMessageBox.Show("成功导出至ReqManager", "提示");
                        return;
                    }
                    if (!string.IsNullOrEmpty(result.message))
                    {
                        SysMessageBox.Show(result.message, "提示");
                        return;
                    }
                }
                else if(response.Content.Contains("error"))
                {
                    ORMErrorResult errorResult = JsonConvert.DeserializeObject<ORMErrorResult>(response.Content);
                    if (errorResult != null)
                    {
                        SysMessageBox.Show(errorResult.error_description, "提示");
                    }
                }
            }
        }

        /// <summary>
        /// Registers this client session with the server and returns the server's boolean answer.
        /// It sends the first uuid, the session token, this machine's IP and MAC, and the port from
        /// the ORMAPIPort setting.
        /// </summary>
        public static bool Start()
        {
            string mac = string.Empty;
            string ip = string.Empty;

            // The list is built with exactly one element, so the count check always passes and mac
            // takes whatever GetLocalMachineMac returns.
            var macList = new List<string>() { StringUtils.GetLocalMachineMac() };
            if (macList.Count > 0)
            {
                mac = macList[0];
            }

            // GetLocalIP returns at most one address. When it returns none, the first IPv4 address
            // of the host name is used instead, and ip stays empty if there is no such address.
            var ipList = GetLocalIP();
            if (ipList.Count > 0)
            {
                ip = ipList[0];
            }
            else
            {
                //获取本地IP地址
                foreach (IPAddress _IPAddress in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
                {
                    // "InterNetwork" is the name of AddressFamily.InterNetwork, so only IPv4
                    // addresses are accepted here.
                    if (_IPAddress.AddressFamily.ToString() == "InterNetwork")
                    {
                        ip = _IPAddress.ToString();
                        break;
                    }
                }
            }

            var client = new RestClient($"{ORMProxy.Instance().url}/api/qualera/start");
            client.Timeout = -1;
            var request = new RestRequest(Method.POST);
            // This request uses _token rather than token, which the document and export calls use.
            request.AddHeader("Authorization", "Bearer " + ORMProxy.Instance()._token);

            // Indexing _uuids[0] needs the proxy to hold at least one uuid before Start is called;
            // an empty list throws here.
            request.AddParameter("uuid", ORMProxy.Instance()._uuids[0]);
            request.AddParameter("token", ORMProxy.Instance()._token);
            request.AddParameter("objectid", string.Empty);
            request.AddParameter("ip", ip);
            request.AddParameter("port", Configuration.AppSettings["ORMAPIPort"]);
            request.AddParameter("mac", mac);

            
            IRestResponse response = client.Execute(request);
            if (response != null && response.Content.Contains("success"))
            {
                OrmReqResult result = JsonConvert.DeserializeObject<OrmReqResult>(response.Content);
                if (result != null)
                {
                    // result.success is not checked. data must read "True" or "False" in any
                    // letter case, because bool.Parse throws on any other text, null included.
                    return bool.Parse(result.data);
                }
            }
            return false;
        }

        /// <summary>
        /// Sends the whole model back in one batch. Diagram images are uploaded first, so their
        /// file ids travel in the same JSON as the model view and the document ids and uuids the
        /// proxy has collected.
        /// </summary>
        public static async Task<bool> SubmitProject()
        {
            string url = ORMProxy.Instance().url + "/api/qualera/batchUpdateQualeraItem";
            var client = new RestClient(url);
            client.Timeout = -1;
            var request = new RestRequest(Method.POST);
            // Uses the session token _token when it is set and falls back to token when it is
            // empty.
            if (!string.IsNullOrEmpty(ORMProxy.Instance()._token))
            {
                request.AddHeader("Authorization", "Bearer " + ORMProxy.Instance()._token);
            }
            else
            {
                request.AddHeader("Authorization", "Bearer " + ORMProxy.Instance().token);
            }
            request.AddHeader("content-type", "application/json");

            var view = new ImportExportService().TryExportModelViewForORM();

            // Uploads run one after another, each awaited. A diagram whose rendering or upload
            // gives no id keeps the FileId it already had.
            foreach (var item in view.DataModels)
            {
                if (item.IsDiagram)
                {
                    var fileId = await UploadFile(item.Id);
                    if (!string.IsNullOrEmpty(fileId))
                    {
                        item.FileId = fileId;
                    }
                }
            }
            var batchView = new BatchView();
            // Ids are joined with commas, so documents "a" and "b" go out as "a,b". An empty list
            // gives an empty string.
            batchView.documentId = string.Join(",", ORMProxy.Instance()._documentIds);
            batchView.uuid = string.Join(",", ORMProxy.Instance()._uuids);
            batchView.qualeraData = new QualeraData() { DataModels = view.DataModels };
            // The BatchView is serialized with Newtonsoft and sent as the raw JSON request body.
            request.AddParameter("application/json", JsonConvert.SerializeObject(batchView), ParameterType.RequestBody);

            IRestResponse response = client.Execute(request);
            if (response != null)
            {
                if (response.Content.Contains("success"))
                {
                    OrmReqResult result = JsonConvert.DeserializeObject<OrmReqResult>(response.Content);
                    if (result != null)
                    {
                        if (result.success)
                        {
                            // Both lists are cleared only on success, so after a failed submit the
                            // same set is still there to send again.
                            ORMProxy.Instance()._documentIds.Clear();
                            ORMProxy.Instance()._uuids.Clear();
                            SysMessageBox.Show("成功提交至ReqManager", "提示");
                            return true;
                        }

                        // A false success flag with an empty message shows nothing and returns
                        // false.
                        if (!string.IsNullOrEmpty(result.message))
                        {
                            SysMessageBox.Show(result.message, "提示");
                        }
                    }
                }
                else if (response.Content.Contains("error"))
                {
                    ORMErrorResult errorResult = JsonConvert.DeserializeObject<ORMErrorResult>(response.Content);
                    if (errorResult != null)
                    {
                        SysMessageBox.Show(errorResult.error_description, "提示");
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Renders a diagram, uploads the image, and returns the server's file id, or an empty
        /// string whenever no id comes back.
        /// </summary>
        public static async Task<string> UploadFile(string diagramId)
        {
            byte[] bitmap = await GetImageOfDiagram(diagramId);
            // GetImageOfDiagram never returns null, so the length test is enough. Unknown ids and
            // item types without an image stop here, before any file is written.
            if (bitmap.Length == 0)
            {
                return string.Empty;
            }

            // The upload attaches its file by path, so the bytes are first written to
            // TempData/<diagramId>.jpg, replacing any earlier file with that name.
            string url = Path.Combine(Global.LocalConfigPath, "TempData", diagramId + ".jpg");

            File.WriteAllBytes(url, bitmap);

            var client = new RestClient($"{ORMProxy.Instance().url}/api/filesSys/uploadQualeraFile".Trim());
            client.Timeout = -1;
            var request = new RestRequest(Method.POST);
            // No Authorization header is added to this request. The form field is named after the
            // diagram id.
            request.AddFile(diagramId, url);

            IRestResponse response = client.Execute(request);

            // The temporary file is deleted as soon as the request returns and before the response
            // is examined, whatever the outcome.
            File.Delete(url);

            if (response != null)
            {
                if (response.Content.Contains("success"))
                {
                    OrmUploadResult result = JsonConvert.DeserializeObject<OrmUploadResult>(response.Content);
                    if (result != null && result.success)
                    {
                        // Only the first entry of data is used. A successful result with an empty
                        // list falls through to the empty string at the end.
                        if (result.data != null && result.data.Count > 0)
                        {
                            return result.data[0].id;
                        }
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
                else if (response.Content.Contains("error"))
                {
                    ORMErrorResult errorResult = JsonConvert.DeserializeObject<ORMErrorResult>(response.Content);
                    if (errorResult != null)
                    {
                        if (!string.IsNullOrEmpty(errorResult.error_description))
                            SysMessageBox.Show(errorResult.error_description);

                        return string.Empty;
                    }
                }
            }

            return string.Empty;
        }
        #endregion

        #region 导入导出

        /// <summary>
        /// Creates new model items under ownerId from a requirement tree. Nodes of type "0" or "1"
        /// become Requirement items; their children of type "2" or "5" get no item of their own and
        /// are joined into the parent's "text" property instead. Links in relationGroup become
        /// typed items between two imported nodes. With IsOnlyNeed set, only nodes marked isNeed
        /// "是" are sought, but their missing ancestors are still imported so the hierarchy stays
        /// whole.
        /// </summary>
        public static void ImportReqItems(Requirements datas, string ownerId)
        {
            
            // importedDatas records which source nodes already have an item, so a node reached
            // more than once across the passes is created only once. dataItems holds the created
            // items and is the only place where parents and link ends are looked up.
            List<ItemData> importedDatas = new List<ItemData>();
            string name = string.Empty;
            var dataItems = new List<DataItem>();

            // The schema ids of the seven link kinds are resolved once here and chosen per
            // relation further down.
            string refines = CustomizationExtend.ToSchemaId("Refine");
            string derives = CustomizationExtend.ToSchemaId("Derive");
            string satisfys = CustomizationExtend.ToSchemaId("Satisfy");
            string verifys = CustomizationExtend.ToSchemaId("Verify");
            string traces = CustomizationExtend.ToSchemaId("Trace");
            string copys = CustomizationExtend.ToSchemaId("Copy");
            string allocates = CustomizationExtend.ToSchemaId("Allocate");
            // schemaId is shared by the local functions. ImportReqItem and ImportRelation both
            // create their item with whatever value it holds when they run, so every caller sets
            // it first.
            string schemaId = string.Empty;

            // Imports each given node, then recurses into its children of type "0" or "1",
            // filtered by isNeed when IsOnlyNeed is set. The recursion runs even when the node
            // itself was already imported.
            void ImportChild(List<ItemData> child)
            {
                foreach (ItemData model in child)
                {
                    // schemaId starts out empty, so it is set to Requirement here before any node
                    // item is created.
                    schemaId = CustomizationExtend.ToSchemaId("Requirement");

                    if (!importedDatas.Contains(model))
                    {
                        // Climbs from the node through parentId and pushes every node not yet
                        // imported. It stops below the first ancestor that is already imported, or
                        // when no item has that parentId, as with "0" for roots. Popping then
                        // imports the highest ancestor first, so each parent is in dataItems
                        // before its child looks it up. Example: for C under B under an imported
                        // A, the stack holds C and B, and the pops import B and then C.
                        Stack<ItemData> parents = new Stack<ItemData>();
                        ItemData temp = model;
                        while (temp != null)
                        {
                            parents.Push(temp);
                            temp = datas.itemdata.Find(a => a.id == temp.parentId);
                            if (temp != null && importedDatas.Contains(temp))
                            {
                                break;
                            }
                        }
                        while (parents.Count > 0)
                        {
                            var node = parents.Pop();
                            ImportReqItem(node);
                        };
                    }


                    if (ORMProxy.Instance().IsOnlyNeed)
                    {
                        List<ItemData> children = datas.itemdata.FindAll(a => (a.nodeType == "0" || a.nodeType == "1") && a.isNeed=="是" && a.parentId == model.id);
                        ImportChild(children);
                    }
                    else
                    {
                        List<ItemData> children = datas.itemdata.FindAll(a => (a.nodeType == "0" || a.nodeType == "1") && a.parentId == model.id);
                        ImportChild(children);
                    }
                }
            }

            // Creates one Requirement item for a node of type "0" or "1". Its "text" is the
            // non-empty contents of its type "2" or "5" children, each followed by CRLF, with the
            // whole result trimmed. For contents "A", "" and "B" this gives "A\r\nB\r\n", which
            // trims to "A\r\nB".
            void ImportReqItem(ItemData model)
            {
                string text = string.Empty;
                List<ItemData> reqs = datas.itemdata.FindAll(a => (a.nodeType == "2" || a.nodeType == "5") && a.parentId == model.id);
                if (ORMProxy.Instance().IsOnlyNeed)
                {
                    reqs = reqs.FindAll(a => a.isNeed == "是");
                }
                foreach (ItemData req in reqs)
                {
                    if (!string.IsNullOrEmpty(req.content))
                    {
                        text += req.content + "\r\n";
                    }
                }
                text = text.Trim();

                // When CreateInstance returns null, the node is neither stored nor marked as
                // imported, so a later pass can try it again.
                DataItem item = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, schemaId, ownerId);
                if (item != null)
                {
                    item.State = (int)DataItemState.Agreed;

                    DataExtends.TryAttachExtraStereotypes(SingleApp.Instance().CurrentWork, item, new string[] { CustomizationExtend.ToStereotypeId("ORMRequirement") });

                    // The literal text "null" is treated as no content, and the change is written
                    // back into the source node.
                    if (model.content == "null")
                    {
                        model.content = string.Empty;
                    }
                    item.Value = model.content;

                    // "id" gets the node's level and "reqID" gets the server id. reqID is the key
                    // every later lookup here, and in RefreshReqItems, uses to find this item
                    // again.
                    ExtendMethodService.TrySetDataPropertyValue(item, "id", model.level);
                    ExtendMethodService.TrySetDataPropertyValue(item, "text", text);
                    ExtendMethodService.TrySetDataPropertyValue(item, "reqID", model.id);

                    // The parent is searched for only among items created in this run; when it is
                    // not found, OwnerId is left unchanged.
                    if (!string.IsNullOrEmpty(model.parentId))
                    {
                        var parent = dataItems.Find(o => ExtendMethodService.TryGetDataProperty(o, "reqID", out DataProperty prop) && prop.Value == model.parentId);
                        if (parent != null)
                        {
                            item.OwnerId = parent.Id;
                        }
                    }

                    // The node is recorded in dataItems and importedDatas only after a successful
                    // create and store.
                    DataStorageService.Instance().AddNewData(item, ownerId);
                    dataItems.Add(item);

                    importedDatas.Add(model);
                }
            }

            // Creates a link item of the current schemaId between the items whose reqID equals
            // itemFrom and itemTo. Both ends must have been created in this run, so a link that
            // touches a filtered or failed node is skipped.
            void ImportRelation(Relation entity)
            {
                DataItem targetItem = dataItems.Find(o => ExtendMethodService.TryGetDataProperty(o, "reqID", out DataProperty prop) && prop.Value == entity.itemTo);
                DataItem sourceItem = dataItems.Find(o => ExtendMethodService.TryGetDataProperty(o, "reqID", out DataProperty prop) && prop.Value == entity.itemFrom);
                if (targetItem != null && sourceItem != null)
                {
                    DataItem item = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, schemaId, ownerId);
                    if (item != null)
                    {
                        item.State = (int)DataItemState.Agreed;

                        DataExtends.TryAttachExtraStereotypes(SingleApp.Instance().CurrentWork, item, new string[] { CustomizationExtend.ToStereotypeId("ORMRequirement") });

                        // name is never reassigned in this method, so every link gets an empty
                        // Value.
                        item.Value = name;
                        item.TargetId = targetItem.Id;
                        item.SourceId = sourceItem.Id;

                        // The link's own server id is stored as reqID, the same property nodes
                        // use, so RefreshReqItems matches links and nodes with one kind of lookup.
                        ExtendMethodService.TrySetDataPropertyValue(item, "reqID", entity.id);

                        DataStorageService.Instance().AddNewData(item, ownerId);
                        dataItems.Add(item);
                    }
                }
            }

            // Roots are the nodes of type "0" or "1" whose parentId is "0".
            List<ItemData> imports = datas.itemdata.FindAll(a => (a.nodeType == "0" || a.nodeType == "1")&& a.parentId=="0");
            if (ORMProxy.Instance().IsOnlyNeed)
            {
                imports = imports.FindAll(a => a.isNeed == "是");

            }
            ImportChild(imports);

            if (ORMProxy.Instance().IsOnlyNeed)
            {
                // Second pass, run only with IsOnlyNeed. A needed text child whose parent has no
                // item yet, for example because that parent is not marked needed, gets its parent
                // imported along with the parent's ancestors and children, so the text has an item
                // to land in.
                var reqs = datas.itemdata.FindAll(a => (a.nodeType == "2" || a.nodeType == "5") && a.isNeed == "是" && dataItems.Find(o => ExtendMethodService.TryGetDataProperty(o, "reqID", out DataProperty prop) && prop.Value == a.parentId) == null);
                var textIds = reqs?.Select(m => m.parentId);
                var texts = datas.itemdata.FindAll(a => textIds.Contains(a.id));
                ImportChild(texts);
            }

            // Third pass: needed nodes of type "0" or "1" that still have no item, such as one
            // under a parent that is not needed, are imported together with their missing
            // ancestors. schemaId is set again because the earlier passes may have run no
            // iteration and left it empty. Unlike ImportChild, this pass does not descend into
            // children.
            if (ORMProxy.Instance().IsOnlyNeed)
            {
                schemaId = CustomizationExtend.ToSchemaId("Requirement");
                List<ItemData> allowNotNeeds = datas.itemdata.FindAll(a => a.isNeed == "是" && (a.nodeType == "0" || a.nodeType == "1"));
                foreach (var resources in allowNotNeeds)
                {
                    if (!importedDatas.Contains(resources))
                    {
                        Stack<ItemData> parents = new Stack<ItemData>();
                        ItemData temp = resources;
                        while (temp != null)
                        {
                            parents.Push(temp);
                            temp = datas.itemdata.Find(a => a.id == temp.parentId);
                            if (temp != null && importedDatas.Contains(temp))
                            {
                                break;
                            }
                        }
                        while (parents.Count > 0)
                        {
                            var node = parents.Pop();
                            ImportReqItem(node);
                        };
                    }

                }
            }

            // A link whose label matches none of the cases gets no schemaId and is not created.
            foreach (var relation in datas.relationGroup)
            {
                string linkType = relation.linkType;
                // schemaId is cleared for each relation, so a label that matches no case cannot
                // reuse the previous relation's schema.
                schemaId = string.Empty;
                if (!string.IsNullOrEmpty(linkType))
                {
                    // The seven link labels map, in order, to the Refine, Derive, Satisfy, Verify,
                    // Trace, Copy and Allocate schema ids resolved at the top.
                    switch (linkType)
                    {
                        case "细化":
                            schemaId = refines;
                            break;
                        case "派生":
                            schemaId = derives;
                            break;
                        case "满足":
                            schemaId = satisfys;
                            break;
                        case "验证":
                            schemaId = verifys;
                            break;
                        case "追踪":
                            schemaId = traces;
                            break;
                        case "复制":
                            schemaId = copys;
                            break;
                        case "分配":
                            schemaId = allocates;
                            break;
                        default:
                            break;
                    }
                    if (!string.IsNullOrEmpty(schemaId))
                    {
                        ImportRelation(relation);

                    }

                }
            }

            // All created items, nodes and links alike, reach the product tree in a single call
            // once they are stored.
            ProductTreeServiceProxyer.Instance().AddTreeNodes(dataItems);
        }

        /// <summary>
        /// Brings the items already under ownerId in line with a newer copy of the tree. Nodes and
        /// links are matched by reqID and updated in place, missing ones are created, and items
        /// whose reqID no longer appears in the data are removed. It follows the passes of
        /// ImportReqItems and adds, under IsOnlyNeed, the removal of items for nodes that are not
        /// needed.
        /// </summary>
        public static void RefreshReqItems(Requirements datas, string ownerId)
        {
            // Nothing in this method adds to importedDatas, so every Contains test below is false
            // and each ancestor walk climbs to the top of its chain. For nodes already under
            // ownerId, the reqID lookup in ImportReqItem turns these repeats into updates.
            List<ItemData> importedDatas = new List<ItemData>();
            string name = string.Empty;
            var dataItems = new List<DataItem>();
            // New items are stored under the package that owns ownerId when there is one, and
            // otherwise under ownerId itself. Existing items are still looked up by ownerId.
            string storageId = DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork, ownerId, out BusinessModel package) ? package.Id : ownerId;

            string refines = CustomizationExtend.ToSchemaId("Refine");
            string derives = CustomizationExtend.ToSchemaId("Derive");
            string satisfys = CustomizationExtend.ToSchemaId("Satisfy");
            string verifys = CustomizationExtend.ToSchemaId("Verify");
            string traces = CustomizationExtend.ToSchemaId("Trace");
            string copys = CustomizationExtend.ToSchemaId("Copy");
            string allocates = CustomizationExtend.ToSchemaId("Allocate");
            string schemaId = string.Empty;

            #region 本地方法

            void ImportChild(List<ItemData> child)
            {
                foreach (ItemData model in child)
                {
                    schemaId = CustomizationExtend.ToSchemaId("Requirement");

                    if (!importedDatas.Contains(model))
                    {
                        Stack<ItemData> parents = new Stack<ItemData>();
                        ItemData temp = model;
                        while (temp != null)
                        {
                            parents.Push(temp);
                            temp = datas.itemdata.Find(a => a.id == temp.parentId);
                            if (temp != null && importedDatas.Contains(temp))
                            {
                                break;
                            }
                        }
                        while (parents.Count > 0)
                        {
                            var node = parents.Pop();
                            ImportReqItem(node);
                        };
                    }

                    if (ORMProxy.Instance().IsOnlyNeed)
                    {
                        List<ItemData> children = datas.itemdata.FindAll(a => (a.nodeType == "0" || a.nodeType == "1") &&a.isNeed=="是"  && a.parentId == model.id);
                        ImportChild(children);
                    }
                    else
                    {
                        List<ItemData> children = datas.itemdata.FindAll(a => (a.nodeType == "0" || a.nodeType == "1") && a.parentId == model.id);
                        ImportChild(children);
                    }

                }
            }

            // Updates the item under ownerId that already carries this node's reqID, or creates a
            // new one when none does.
            void ImportReqItem(ItemData model)
            {
                string text = string.Empty;
                List<ItemData> reqs = datas.itemdata.FindAll(a => (a.nodeType == "2" || a.nodeType == "5") && a.parentId == model.id);
                if (ORMProxy.Instance().IsOnlyNeed)
                {
                    reqs = reqs.FindAll(a => a.isNeed == "是");
                }
                foreach (ItemData req in reqs)
                {
                    if (!string.IsNullOrEmpty(req.content))
                    {
                        text += req.content + "\r\n";
                    }
                }
                text = text.Trim();

                bool isExist = false;
                if (DataExtends.TryGetAllDataItemsByOwner(SingleApp.Instance().CurrentWork, ownerId, out List<DataItem> items))
                {
                    var existItem = items.Find(o => ExtendMethodService.TryGetDataProperty(o, "reqID", out DataProperty prop) && prop.Value == model.id);
                    if (existItem != null)
                    {
                        isExist = true;
                        existItem.TrySetDataPropertyValue("text", text);
                        existItem.TrySetDataPropertyValue("id", model.level);
                        // Absent content, or content that is exactly "null", gives an empty value.
                        existItem.Value = (model.content == null || model.content == "null") ? string.Empty : model.content;

                        // Re-parenting applies only below the root. A parent item that is found
                        // becomes the owner; otherwise the item moves directly under ownerId.
                        // Nodes whose parentId is empty or "0" keep their current owner.
                        if (!string.IsNullOrEmpty(model.parentId) && model.parentId != "0")
                        {
                            var parent = items.Find(o => ExtendMethodService.TryGetDataProperty(o, "reqID", out DataProperty prop) && prop.Value == model.parentId);
                            if (parent != null)
                            {
                                existItem.OwnerId = parent.Id;
                            }
                            else
                            {
                                existItem.OwnerId = ownerId;
                            }
                        }
                        // The tree label is refreshed here because Value may have changed.
                        ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(existItem);
                    }
                }

                if (isExist)
                {
                    return;
                }

                DataItem item = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, schemaId, ownerId);
                if (item != null)
                {
                    item.State = (int)DataItemState.Agreed;

                    DataExtends.TryAttachExtraStereotypes(SingleApp.Instance().CurrentWork, item, new string[] { CustomizationExtend.ToStereotypeId("ORMRequirement") });

                    if (model.content == "null")
                    {
                        model.content = string.Empty;
                    }
                    item.Value = model.content;

                    ExtendMethodService.TrySetDataPropertyValue(item, "id", model.level);
                    ExtendMethodService.TrySetDataPropertyValue(item, "text", text);
                    ExtendMethodService.TrySetDataPropertyValue(item, "reqID", model.id);

                    if (!string.IsNullOrEmpty(model.parentId) && model.parentId != "0")
                    {
                        // The parent is searched for among the items fetched above, so it is found
                        // only if it was already under ownerId when this call began.
                        var parent = items.Find(o => ExtendMethodService.TryGetDataProperty(o, "reqID", out DataProperty prop) && prop.Value == model.parentId);
                        if (parent != null)
                        {
                            item.OwnerId = parent.Id;
                        }
                    }

                    // Stored under storageId rather than ownerId.
                    DataStorageService.Instance().AddNewData(item, storageId);
                    dataItems.Add(item);
                }
            }

            // Link ends are looked up among all items under ownerId, not only the ones created in
            // this run, so a link can join a new node to an old one. An existing link with the
            // same reqID only has its ends updated, and its schema stays as it was even when
            // linkType differs.
            void ImportRelation(Relation entity)
            {
                if (DataExtends.TryGetAllDataItemsByOwner(SingleApp.Instance().CurrentWork, ownerId, out List<DataItem> items))
                {
                    DataItem targetItem = items.Find(o => ExtendMethodService.TryGetDataProperty(o, "reqID", out DataProperty prop) && prop.Value == entity.itemTo);
                    DataItem sourceItem = items.Find(o => ExtendMethodService.TryGetDataProperty(o, "reqID", out DataProperty prop) && prop.Value == entity.itemFrom);
                    if (targetItem != null && sourceItem!=null)
                    {
                        bool isExist = false;

                        var existItem = items.Find(o => ExtendMethodService.TryGetDataProperty(o, "reqID", out DataProperty prop) && prop.Value == entity.id);
                        if (existItem != null)
                        {
                            isExist = true;
                            existItem.TargetId = targetItem.Id;
                            existItem.SourceId = sourceItem.Id;

                            ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(existItem);
                        }

                        if(isExist) return; 

                        DataItem item = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, schemaId, ownerId);
                        if (item != null)
                        {
                            item.State = (int)DataItemState.Agreed;

                            DataExtends.TryAttachExtraStereotypes(SingleApp.Instance().CurrentWork, item, new string[] { CustomizationExtend.ToStereotypeId("ORMRequirement") });

                            item.Value = name;
                            item.TargetId = targetItem.Id;
                            item.SourceId = sourceItem.Id;

                            ExtendMethodService.TrySetDataPropertyValue(item, "reqID", entity.id);

                            DataStorageService.Instance().AddNewData(item, storageId);
                            dataItems.Add(item);
                        }
                    }
                }
            }

            #endregion

            List<ItemData> imports = datas.itemdata.FindAll(a => (a.nodeType == "0" || a.nodeType == "1") && a.parentId == "0");
            if (ORMProxy.Instance().IsOnlyNeed)
            {
                imports = imports.FindAll(a => a.isNeed == "是");
            }
            ImportChild(imports);

            if (ORMProxy.Instance().IsOnlyNeed)
            {
                var reqs = datas.itemdata.FindAll(a => (a.nodeType == "2" || a.nodeType == "5") && a.isNeed == "是" && dataItems.Find(o => ExtendMethodService.TryGetDataProperty(o, "reqID", out DataProperty prop) && prop.Value == a.parentId) == null);
                var textIds = reqs?.Select(m => m.parentId);
                var texts = datas.itemdata.FindAll(a => textIds.Contains(a.id));
                ImportChild(texts);
            }

            // Reports whether any descendant, of any node type and at any depth, is marked "是".
            // For A not needed, B under A not needed, and C under B needed, CheckIsChildOk(A) is
            // true by way of B.
            bool CheckIsChildOk(ItemData itemData)
            {
                bool result = false;
                var children = datas.itemdata.FindAll(a => a.parentId == itemData.id);
                foreach (var child in children)
                {
                    if (child.isNeed == "是")
                    {
                        result = true;
                        break;
                    }

                    var childResult = CheckIsChildOk(child);
                    if (childResult)
                    {
                        result = true;
                        break;
                    }
                }

                return result;
            }
            // With IsOnlyNeed set, items for nodes not marked needed are removed from the tree. An
            // exception is made for those that still lead to a needed descendant, which are kept
            // so that descendant keeps its place in the hierarchy.
            if (ORMProxy.Instance().IsOnlyNeed)
            {
                // The test != "是" catches every other value, null included.
                var deleteDatas = datas.itemdata.FindAll(a => a.isNeed != "是");
                if (DataExtends.TryGetAllDataItemsByOwner(SingleApp.Instance().CurrentWork, ownerId, out List<DataItem> items))
                {
                    foreach (var deleteData in deleteDatas)
                    {
                        var dataItem = items.Find(o => ExtendMethodService.TryGetDataProperty(o, "reqID", out DataProperty prop) && prop.Value == deleteData.id);
                        if (dataItem != null )
                        {
                            var isChildOk = CheckIsChildOk(deleteData);
                            if (!isChildOk)
                            {
                                ProductTreeServiceProxyer.Instance().DeleteTreeNode(dataItem);
                            }
                        }
                    }
                }
            }



            if (ORMProxy.Instance().IsOnlyNeed)
            {
                schemaId = CustomizationExtend.ToSchemaId("Requirement");
                List<ItemData> allowNotNeeds = datas.itemdata.FindAll(a => a.isNeed == "是" && (a.nodeType == "0" || a.nodeType == "1"));
                foreach (var resources in allowNotNeeds)
                {
                    if (!importedDatas.Contains(resources))
                    {
                        Stack<ItemData> parents = new Stack<ItemData>();
                        ItemData temp = resources;
                        while (temp != null)
                        {
                            parents.Push(temp);
                            temp = datas.itemdata.Find(a => a.id == temp.parentId);
                            if (temp != null && importedDatas.Contains(temp))
                            {
                                break;
                            }
                        }
                        while (parents.Count > 0)
                        {
                            var node = parents.Pop();
                            ImportReqItem(node);
                        };
                    }

                }
            }

            foreach (var relation in datas.relationGroup)
            {
                string linkType = relation.linkType;
                schemaId = string.Empty;
                if (!string.IsNullOrEmpty(linkType))
                {
                    switch (linkType)
                    {
                        case "细化":
                            schemaId = refines;
                            break;
                        case "派生":
                            schemaId = derives;
                            break;
                        case "满足":
                            schemaId = satisfys;
                            break;
                        case "验证":
                            schemaId = verifys;
                            break;
                        case "追踪":
                            schemaId = traces;
                            break;
                        case "复制":
                            schemaId = copys;
                            break;
                        case "分配":
                            schemaId = allocates;
                            break;
                        default:
                            break;
                    }
                    if (!string.IsNullOrEmpty(schemaId))
                    {
                        ImportRelation(relation);

                    }

                }
            }

            // Only newly created items are added to the tree here; updated items had their names
            // refreshed as they were found.
            ProductTreeServiceProxyer.Instance().AddTreeNodes(dataItems);

            // Final sweep: an item under ownerId whose non-empty reqID matches neither a node id
            // nor a link id in the new data is removed from the tree. Only Agreed items are
            // removed, which is the state every item made by these imports gets; an item in
            // another state keeps its stale reqID.
            if (DataExtends.TryGetAllDataItemsByOwner(SingleApp.Instance().CurrentWork, ownerId, out List<DataItem> allItems))
            {
                foreach (var dataItem in allItems)
                {
                    if (ExtendMethodService.TryGetDataProperty(dataItem, "reqID", out DataProperty prop) && !string.IsNullOrEmpty(prop.Value))
                    {
                        var itemData = datas.itemdata.Find(a => a.id == prop.Value);
                        var relationData = datas.relationGroup.Find(a => a.id == prop.Value);
                        if (itemData == null && relationData == null && dataItem.State == (int)DataItemState.Agreed)
                        {
                            ProductTreeServiceProxyer.Instance().DeleteTreeNode(dataItem);
                        }
                    }
                }
            }
        }

        #endregion

        #region 本地方法

        /// <summary>
        /// Returns a list of at most one address. If the host name resolves to a single address,
        /// that address is returned. If it resolves to several, the result is the first one, in WMI
        /// adapter order, that is in the resolved list and sits on an IP-enabled adapter with a
        /// default gateway and a MAC longer than six characters once ':' and '-' are removed.
        /// </summary>
        private static List<string> GetLocalIP()
        {
            List<string> IPList = new List<string>();
            List<string> IpNetList = new List<string>();
            // Any exception, from name resolution or from the WMI query, returns an empty list.
            // IPList gets its single entry only just before a return, so nothing partial can leak
            // out.
            try
            {
                #region 获取内网IP
                foreach (IPAddress _IPAddress in Dns.Resolve(Dns.GetHostName()).AddressList)
                {
                    IpNetList.Add(_IPAddress.ToString());
                }
                // A host that resolves to exactly one address skips the adapter query entirely.
                if (IpNetList.Count() == 1)
                {
                    IPList.Add(IpNetList[0].ToString());
                    return IPList;

                }
                else if (IpNetList.Count() == 0)
                {
                    return IPList;
                }

                ManagementClass managementClass = new ManagementClass("Win32_NetworkAdapterConfiguration");
                ManagementObjectCollection manageObjectCollection1 = managementClass.GetInstances();
                foreach (ManagementObject managementObject in manageObjectCollection1)
                {
                    if (Convert.ToBoolean((managementObject)["ipEnabled"]) == true)
                    {
                        foreach (string ip in (string[])managementObject["IPAddress"])
                        {
                            // Only addresses that also appear in the name-resolution list are
                            // considered, which ties each adapter's address back to the host name.
                            if (IpNetList.Contains(ip))
                            {
                                if (((string[])managementObject["DefaultIPGateway"]).Length > 0)//判断是否有默认网关 
                                {
                                    string temp = managementObject["MacAddress"].ToString().Replace(":", "").Replace("-", "");
                                    if (!string.IsNullOrEmpty(temp) && temp.Length > 6)
                                    {
                                        temp = temp.Substring(0, 6);
                                        IPList.Add(ip);
                                        return IPList;
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion

            }
            catch
            {
                return IPList;
            }
            return IPList;
        }

        /// <summary>
        /// Rendering runs on the Avalonia UI thread, because bitmaps of views have to be produced
        /// there. Only diagrams, tables, tables with trees and matrices produce
        /// bytes. Every other type returns an empty array, never null.
        /// </summary>
        private static async Task<byte[]> GetImageOfDiagram(string diagramId)
        {
            byte[] bytes = null;

            // Awaiting InvokeAsync means bytes has been set, or left null, by the time execution
            // reaches the return below.
            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                // An id that matches no data item, or an item of any other type, leaves bytes
                // null.
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, diagramId, out DataItem dataItem))
                {
                    switch (dataItem.GetDataType())
                    {
                        case EnumDataType.Diagram:
                            if (ProductImageService.Instance().TryGetImageOfDiagram(dataItem.Id, out var bitmap))
                            {
                                using (MemoryStream ms = new MemoryStream())
                                {
                                    (bitmap as Avalonia.Media.Imaging.Bitmap).Save(ms);
                                    bytes = ms.ToArray();
                                }
                            }
                            break;
                        case EnumDataType.Table:
                        case EnumDataType.TableAndTree:
                        case EnumDataType.Matrix:
                            // Tables, tables with trees and matrices share one rendering call that
                            // takes the whole data item rather than only its id.
                            if (ProductImageService.Instance().TryGetImageOfTableMatrix(dataItem, out var bitmap1))
                            {
                                using (MemoryStream ms = new MemoryStream())
                                {
                                    (bitmap1 as Avalonia.Media.Imaging.Bitmap).Save(ms);
                                    bytes = ms.ToArray();
                                }
                            }
                            break;
                    }
                }
            });

            return bytes ?? new byte[] { };
        }
        #endregion
    }

}
