/*
 * Two serializer contracts: one serializes to strings, the generic one to a caller-chosen TData
 * representation.
 */
namespace Diagnostic.Common.Serialization.Abstract
{
    public interface ISerializer
    {
        string Serialize<T>(T obj);

        T Deserialize<T>(string data);
    }

    public interface ISerializer<TData>
    {
        TData Serialize<T>(T obj);

        T Deserialize<T>(TData data);
    }
}
