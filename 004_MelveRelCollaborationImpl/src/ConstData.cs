/*
 * Declares two public string constants holding GUID-formatted identifiers for administrator roles.
 */
namespace MelveRel.Collaboration.Impl
{
    public class ConstData
    {
        public const string SecurityAdminId = "fee6faf4-820b-421a-b254-297b636e2ba0";
        public const string AuditAdminId = "c281ab83-ea08-4e52-84fc-052aa6e8253d";

    }
}
