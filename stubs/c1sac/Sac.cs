// A stand-in for the maker's authorization-code library: the authorization number is computed
// from this machine's name and user name, so it is the same on every call on one machine and
// differs across machines.
using System;
using System.Security.Cryptography;
using System.Text;

namespace C1Sac
{
    public static class Sac
    {
        public static string GetAuthenticationNumber()
        {
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "\\" + Environment.UserName));
                return (BitConverter.ToUInt64(hash, 0) % 1000000000000UL).ToString("D12");
            }
        }
    }
}
