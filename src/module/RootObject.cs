/*
 * Groups a code, message, DataObject and RealmObject in public fields; the constructor sets none,
 * so code starts at zero and the references start null.
 */
using System;

namespace CALVATO.module
{
    class RootObject
    {
        public int code;
        public String message;
        public DataObject data;
        public RealmObject realm_access;

        public RootObject()
        {
        }
    }
}
