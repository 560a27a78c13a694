namespace VReport.Graphs
{
    // Façon de tracer une série.
    public enum TypeGraphSerie
    {
        Lineaire = 0,
        Line = Lineaire,
        Bar = 1,
    }
}
