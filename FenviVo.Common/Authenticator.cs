/*
 * Checks a login by challenge and response. SetChallenge builds a User from the stored entry for
 * that login together with the issued challenge. Authenticate then recomputes the SHA-1 of the
 * UTF-8 password followed by the challenge and compares it with the client's reply. Only the user
 * from the latest SetChallenge is held, so calls must come in that order on one instance.
 */
using System;
using System.Text;
using System.Collections;


using System.Security.Cryptography;

using FenviVo.Generic;

namespace FenviVo.Common
{
	public class Authenticator
	{
		protected IDictionary _users		= null;
		protected User		_user			= null;

		public Authenticator( IDictionary users )
		{
			// A null dictionary is replaced by an empty synchronized Hashtable, so every lookup
			// then fails.
			_users						= users != null ? users : Hashtable.Synchronized( new Hashtable() );
		}

		public bool Indentify( string login )
		{
			return _users.Contains( login );
		}

		public bool SetChallenge( string login, byte[] challenge )
		{
			if( Indentify( login ) )
			{
				_user					= new User( (User)_users[ login ], challenge );
				return true;
			}
			return false;
		}

		public bool Authenticate( string login, byte[] challengeResponse )
		{
			// The login must exactly match the challenged user and must still be present in the
			// dictionary.
			if( _user != null && Indentify( login ) && _user.Login == login )
			{
				byte[] cr				= CreateChallengeResponse( _user.Password, _user.Challenge );
				return Util.CompareByteArrays( cr, challengeResponse );
			}
			return false;
		}

		public static byte[] CreateChallengeResponse( string password, byte[] challenge )
		{
			try
			{
			Logger.WriteLog( @"challenge: " + Util.ByteArray2HexString( challenge, @"" ), Logger.LOG_INET );

			HashAlgorithm	ha		= new SHA1CryptoServiceProvider();
			CryptoStream	cs		= new CryptoStream(System.IO.Stream.Null, ha, CryptoStreamMode.Write);

			cs.Write( Encoding.UTF8.GetBytes( password ), 0, Encoding.UTF8.GetByteCount( password ) );				
			cs.Write( challenge, 0, challenge.Length );
			cs.Close();

			return ha.Hash;
			}
			catch( Exception ex )
			{
				Logger.WriteLog( ex.Message, Logger.LOG_ERRORS );
				Logger.WriteLog( ex.StackTrace, Logger.LOG_ERRORS );

				// Returns null on any failure, for example a null password or challenge.
				return null;
			}
		}

		public User User
		{
			get
			{
				return _user;
			}
		}

	}
}
