namespace LatoolNet
{
    /// <summary>
    /// Members common to every internal matrix.
    /// </summary>
    interface IMatrix
    {
        int RowNum { get; }

        int ColNum { get; }

        MatrixType Type { get; }

        bool IsFactorized { get; }

        void Factorize();

        void Invert();

        /// <summary>
        /// Solves with the factorized matrix; b receives the solution.
        /// </summary>
        void Solve(IMatrix b);

        /// <summary>
        /// Solves with LAPACK's simple driver; b receives the solution.
        /// </summary>
        void SolveWithSimpleDriver(IMatrix b);
    }

    /// <summary>
    /// Adds double element access by (row, column) and a copy of the same matrix kind.
    /// </summary>
    interface IDoubleMatrix : IMatrix
    {
        double this[int i, int j] { get; set; }

        IDoubleMatrix Clone();
    }

    /// <summary>
    /// Complex counterpart of IDoubleMatrix, with Complex elements.
    /// </summary>
    interface IComplexMatrix : IMatrix
    {
        Complex this[int i, int j] { get; set; }

        IComplexMatrix Clone();
    }
}
