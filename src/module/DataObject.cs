/*
 * Wraps a single Token reference; the empty constructor leaves it null until assigned.
 */
namespace CALVATO.module
{
    class DataObject
    {
        public Token token;

        public DataObject()
        {
        }
    }

}
