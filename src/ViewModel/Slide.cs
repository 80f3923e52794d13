namespace DORVITRO.ViewModel
{
    /// <summary>
    /// One stored slide, keyed by its time.
    /// </summary>
    public class Slide
    {
        [SqlSugar.SugarColumn(IsPrimaryKey = true)]
        public long Time { get; set; }
    }
}
