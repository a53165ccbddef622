/*
 * Declares the openApi/cooperation route controller, which defines no actions.
 */
using Microsoft.AspNetCore.Mvc;

namespace GARVELIO.MelveRel.API.Controllers
{
    [ApiController]
    [Route("openApi/cooperation")]
    public class CooperationController : ControllerBase
    {
    }
}
