/*
 * Exposes project and diagram data over HTTP under MelveRel/Data/{action}. Each action hands the
 * work to the DataAcquisitionService singleton and turns its result into a file, a 404 or an
 * OrmReqResult envelope.
 */
using Microsoft.AspNetCore.Mvc;
using System;
using System.IO;
using System.Threading.Tasks;
using GARVELIO.MelveRel.ORM;

namespace GARVELIO.MelveRel.API.Controllers
{
    [Route("MelveRel/[controller]/[action]")]
    [ApiController]
    public class DataController : ControllerBase
    {
        [HttpGet]
        public async Task<IActionResult> GetImageOfDiagram([FromQuery] string diagramId)
        {
            var imageData = await DataAcquisitionService.Instance().GetImageOfDiagram(diagramId);
            if (imageData == null)
            {
                // Only a null result counts as missing here. A zero-length array is still sent,
                // labelled as image/jpeg.
                return NotFound("Diagram image not found.");
            }
            return File(imageData, "image/jpeg");
        }
        #region CustomAPI

        /// <summary>
        /// 工程实现文件所有数据
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public IActionResult GetProjectModel()
        {
            var filePath = DataAcquisitionService.Instance().GetProjectModel();

            if (!System.IO.File.Exists(filePath))
            {
                return NotFound("Project file not found.");
            }
            // The FileStreamResult disposes this stream after the response has been sent, so it is
            // not closed here.
            var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
            return File(fileStream, "application/zip", "工程文件.zip");
        }

        [HttpPost]
        public IActionResult CreateProject([FromBody] Dto.CreateProjectDto createProject)
        {
            // There is no try/catch here, so a service exception propagates and the framework
            // answers with a 500 instead of an OrmReqResult.
            var result= DataAcquisitionService.Instance().CreateProject(createProject);
            OrmReqResult reqResult = new OrmReqResult();
            reqResult.code = 200;
            reqResult.message = "OK";
            reqResult.data = result.ToString();
            return Ok(reqResult);
        }

        [HttpPost]
        public async Task<IActionResult> OpenMelveRelProject([FromBody] string openPath)
        {
            try
            {
                // The request body must be a single JSON string holding the project path. The
                // other two service arguments are passed as empty strings.
                var data = await DataAcquisitionService.Instance().OpenProject(openPath, string.Empty, string.Empty);
                Console.WriteLine("工程打开成功.");
                APISysLog.Output(APILogType.Info, "end--OpenQualeraPro");
                OrmReqResult reqResult = new OrmReqResult();
                reqResult.code = 200;
                reqResult.message = "OK";
                reqResult.data = data;
                return Ok(reqResult);
            }
            catch (Exception ex)
            {
                APISysLog.Output(APILogType.Error, $"OpenMelveRelPro 错误: {ex.Message}");
                // Failures are logged and return a plain-text 500 rather than an OrmReqResult.
                return StatusCode(500, $"打开工程失败: {ex.Message}");
            }
        }
        #endregion
    }
}
