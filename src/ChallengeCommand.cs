/*
 * Reads the server's JSON reply for game commands: the status field becomes the command's Status;
 * a status of 500 yields an error number that is logged, with two known numbers also sent to
 * analytics; and any other status stores the result field for handlers to read.
 */
using System;
using BC_Json;

public class ChallengeCommand : HttpCommand
{
  public class InvalidDataError : Exception
  {
    public InvalidDataError()
    {
    }
  }

  public ChallengeCommand(HttpVerb method, string path)
    : base(method, path, true)
  {
  }

  public ChallengeCommand(HttpVerb method)
    : base(method, true)
  {
  }

  protected override void SetTextData(string data)
  {
    // Status is taken from the body's status field, and on 500 _result is not assigned.
    JsonObject jsonObject = op.Deserialize(data) as JsonObject;
    Status = jsonObject.ParseInt("status");
    if (Status == 500)
    {
      ErrNo = jsonObject.ParseInt("error");
      DbgUtil.Error("Server Error. ErrorCode {0}", ErrNo.ToString());
      if (ErrNo == 90)
      { //ERR_NOT_ENOUGH_CURRENCY server error
        DbgUtil.Error("Client/Server data not synchronized. NOT ENOUGH VIRTUAL CURRENCY");
        Analytics.SendDesignEvent(Analytics.EventArea.NULL, "ERROR:NO_CURRENCY");
      }
      else if (ErrNo == 91)
      { //ERR_NOT_ENOUGH_ENERGY server error
        DbgUtil.Error("Client/Server data not synchronized. NOT ENOUGH ENERGY");
        Analytics.SendDesignEvent(Analytics.EventArea.NULL, "ERROR:NO_ENERGY");
      }
    }
    else
    {
      // When the reply has no result key, TryGetValue leaves _result at its default.
      jsonObject.TryGetValue("result", out _result);
    }
  }

  private void ParseJSON(JsonObject jsonObject)
  {
  }
}
