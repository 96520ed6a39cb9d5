/*
 * Shared default JSON and binary serializer instances, both using UTF-8.
 */
namespace Connecter {
    public static class Serializers {
        public static readonly JSONSerializer JSON = new JSONSerializer();
        public static readonly BinarySerializer Binary = new BinarySerializer();
    }
}
