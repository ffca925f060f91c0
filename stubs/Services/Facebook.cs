// Stands in for the Facebook SDK's login: the player is signed in as a local Facebook user whose id and access
// token are derived from the data folder, so every run (and a device whose game storage was cleared) is the same user.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Facebook.Unity
{
	public class AccessToken
	{
		public string UserId { get; private set; }
		public string TokenString { get; private set; }

		public static AccessToken CurrentAccessToken
		{
			get
			{
				byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(Path.GetFullPath(UnityEngine.Application.persistentDataPath)));
				return new AccessToken { UserId = (BitConverter.ToUInt64(hash, 0) % 1000000000000000UL).ToString(), TokenString = Convert.ToHexString(hash, 8, 24) };
			}
		}
	}
}
