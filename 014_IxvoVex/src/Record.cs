/// <summary>
/// Holds a text label with an integer start and length, all freely settable.
/// </summary>
internal class Record
{
    public Record()
    {
    }

    public string Label { get; set; }

    public int Start { get; set; }

    public int Length { get; set; }
}
