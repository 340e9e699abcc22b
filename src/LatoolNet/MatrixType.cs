namespace LatoolNet
{
    /// <summary>
    /// Kinds of matrix, each kept in its LAPACK storage scheme.
    /// </summary>
    public enum MatrixType
    {
        /// <summary>
        /// Complex kinds repeat the double kinds in the same order, six positions later.
        /// </summary>
        DoubleGeneral,
        DoubleGeneralTridiagonal,
        DoubleGeneralBand,
        DoubleSymmetric,
        DoubleSymmetricTridiagonal,
        DoubleSymmetricBand,
        ComplexGeneral,
        ComplexGeneralTridiagonal,
        ComplexGeneralBand,
        ComplexHermitian,
        ComplexHermitianTridiagonal,
        ComplexHermitianBand
    }
}
