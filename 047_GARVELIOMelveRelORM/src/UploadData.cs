namespace GARVELIO.MelveRel.ORM;

/// <summary>
/// One entry of the "data" list of an upload reply: the id the server gave the uploaded file.
/// </summary>
public class UploadData
{
    public string id { get; set; }
}
