using System;

public class ServerException : Exception
{
    public enum ErrorCode { GetLeaderbord, Login }

    public ErrorCode errorCode;

    public ServerException(ErrorCode errorCode, string message) : base(message)
    {
        this.errorCode = errorCode;
    }
}
