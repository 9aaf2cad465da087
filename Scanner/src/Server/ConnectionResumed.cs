namespace Scanner.Server
{
    public delegate bool ConnectionResumed(bool forceSend);
}
