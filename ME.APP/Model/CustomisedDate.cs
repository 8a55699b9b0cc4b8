namespace ME.APP.Model
{
    /// <summary>The time-zone service's answer: the local date and time.</summary>
    public class CustomisedDate
    {
        public string formatted { get; set; }
    }
}
