/*
 * Throws LatoolException naming (row, col) when either index falls outside 0 to RowNum - 1 or 0 to
 * ColNum - 1.
 */
namespace LatoolNet
{
    class Validator
    {
        public static void CheckMatrixRange(IMatrix mat, int row, int col)
        {
            if (row < 0 || col < 0 || row > mat.RowNum - 1 || col > mat.ColNum - 1)
            {
                throw new LatoolException("(" + row + ", "
                                          + col + ") is out of range.");
            }
        }
    }
}
