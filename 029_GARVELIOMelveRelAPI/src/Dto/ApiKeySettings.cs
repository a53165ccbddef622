/*
 * Holds one configured API key as a settable string property.
 */
namespace GARVELIO.MelveRel.API.Dto;

public class ApiKeySettings
{
    public string ApiKey { get; set; } = string.Empty;
}
