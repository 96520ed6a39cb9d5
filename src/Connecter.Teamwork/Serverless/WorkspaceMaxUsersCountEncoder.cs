/*
 * Stores a workspace user limit as Base64 of its UTF-8 decimal text and reads it back; for
 * example, 5 becomes "5", which encodes to "NQ==".
 */
using System;
using System.Text;
using sybelio.Diagnostics;

namespace Connecter.Teamwork.Serverless
{
    public static class WorkspaceMaxUsersCountEncoder
    {
        public static readonly Encoding Encoding = Encoding.UTF8;

        public static string Encode( int maxUsersCount )
        {
            return Convert.ToBase64String( Encoding.GetBytes( maxUsersCount.ToString() ) );
        }

        public static bool TryDecode( string base64EncodedValue, out int maxUsersCount )
        {
            try
            {
                // Non-numeric text makes int.TryParse return false with 0. Bad Base64 or null
                // input throws, is logged, and then yields false with -1.
                return int.TryParse( Encoding.GetString( Convert.FromBase64String( base64EncodedValue ) ), out maxUsersCount );
            }
            catch (Exception ex)
            {
                Log.Error( ex, "error while trying to decode workspace users limit setting" );
            }

            maxUsersCount = -1;
            return false;
        }
    }
}
