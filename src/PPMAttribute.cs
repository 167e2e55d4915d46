namespace ZaltaLia
{
    /// <summary>
    /// One name/value pair of a request or a response; the property names are the JSON keys.
    /// </summary>
    public class PPMAttribute
    {
        public string name { get; set; }
        public string value { get; set; }

        public PPMAttribute(string name, string value)
        {
            this.name = name;
            this.value = value;
        }
    }
}
