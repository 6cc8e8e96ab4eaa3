/*
 * Declares an empty public class with no members or behavior.
 */
namespace JALRINIX.Common.Model.DAO.Static
{
    public class FieldDao
    {
    }
}
