using System;

namespace LatoolNet.Example
{
    /// <summary>
    /// Solves A x = b, with A and b read from the two files named on the command line
    /// (one row a line, like [4,1]), and prints x.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            Matrix a = Matrix.Load(args[0]);
            Matrix b = Matrix.Load(args[1]);
            LinearEquation.Solve(a, b);
            Console.Write(b.ToString());
        }
    }
}
