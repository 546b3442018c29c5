/*
 * Holds one access_token string, which stays null after construction until a caller assigns it.
 */
using System;

namespace CALVATO.module
{
    class Token
    {
        public String access_token;

        public Token()
        {
        }
    }
}
