/*
 * Reply from an upload: success flag, message, code and returned items.
 */
using System.Collections.Generic;

namespace GARVELIO.MelveRel.ORM;

public class OrmUploadResult
{
    public bool success { get; set; }
    public string message { get; set; }
    public int code { get; set; }
    public List<UploadData> data = new List<UploadData>();
}
