/*
 * Declares an empty class with no members, referenced by RootObject's realm_access field.
 */
namespace CALVATO.module
{
    class RealmObject
    {
    }
}
