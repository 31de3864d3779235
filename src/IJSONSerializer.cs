/*
 * Interface with two SimpleJSON node callbacks, one for receiving JSON and one for requesting it.
 */
using SimpleJSON;

public interface IJSONSerializer
{
    void OnReceiveJson(JSONNode N);
    void OnRequestJson(JSONNode N);
}
