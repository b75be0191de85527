using System;

namespace _05_3WebRequestModel
{
    /// <summary>
    /// The model that 005_06WebRequestServer serializes with BinaryFormatter and
    /// 003_052WebRequestClient deserializes.
    /// </summary>
    [Serializable]
    public class Person
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int Age { get; set; }
    }
}
