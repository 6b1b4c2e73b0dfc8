/*
 * Body for posting a token, a digest and an anonymous flag; its attribute pairs the /auth path
 * with the Credentials type.
 */
using System;

namespace CalvaVio
{
  [RemotePost("/auth", typeof(Credentials))]
  public class CredentialsPostData
  {
    public string Token { get; set;  }
    public string Digest { get; set;  }
    public Boolean Anonymous { get; set;  }

    public CredentialsPostData()
    {
    }

    public CredentialsPostData(String token, String digest, Boolean anonymous)
    {
      Token = token;
      Digest = digest;
      Anonymous = anonymous;
    }
  }
}
