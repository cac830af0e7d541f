/*
 * Server records read from JSON. The lower-case property names serve as the keys, @long is written
 * that way because long is a C# keyword, and description is an object so that it can take any JSON
 * value.
 */
namespace FenroZo.Code.DataTypes
{
    class DynamicServer
    {
        public int id { get; set; }
        public string ip_address { get; set; }
        public string[] search_keywords { get; set; }
        public Category[] categories { get; set; }
        public string name { get; set; }
        public string domain { get; set; }
        public float price { get; set; }
        public string flag { get; set; }
        public string country { get; set; }
        public Location location { get; set; }
        public int load { get; set; }
        public Features features { get; set; }
    }

    public class Location
    {
        public float lat { get; set; }
        public float @long { get; set; }
    }

    public class Features
    {
        public bool openvpn_tcp { get; set; }
        public bool openvpn_udp { get; set; }
    }

    public class Category
    {
        public string name { get; set; }
        public object description { get; set; }
    }
}
