/*
 * Carries a project's product library id and name, plus a numeric secret id with its name.
 */
namespace MelveRel.Collaboration.Interface
{
    public class ProjectAdditionalInfo
    {
        public string ProductLibraryId { get; set; }

        public string ProductLibraryName { get; set; }


        public int SecretId { get; set; }

        public string SecretName { get; set; }
    }
}
