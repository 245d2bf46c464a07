/*
 * Checks the geometry library's matrix and vector rules that the exports and imports depend on:
 * which factor of a product acts first, compose and decompose, the affine inverse, the array order
 * after a transpose, and the overloaded vector operators.
 */
using System;
using TALLENEX.Shared.Geometry;
using Xunit;

namespace StruWalker.Tests
{
    public class MatrixAndVectorTests
    {
        [Fact]
        public void Product_AppliesTheRightHandMatrixFirst()
        {
            Matrix4 move = Matrix4.TranslationMatrix(new Vector3(10, 0, 0));
            Matrix4 turn = Matrix4.RotationMatrix(Matrix3.ZRotation(Math.PI / 2));

            // move * turn turns first: x becomes (0,1,0), then moves to (10,1,0); turn * move
            // moves x to (11,0,0), then turns it to (0,11,0).
            Assert.True(new Vector3(10, 1, 0) == (move * turn) * Vector3.XAxis);
            Assert.True(new Vector3(0, 11, 0) == (turn * move) * Vector3.XAxis);
        }

        [Fact]
        public void ComposeScalesThenRotatesThenMoves_AndDecomposeUndoesIt()
        {
            Matrix3 turn = Matrix3.AxisAngleRotation(new Vector3(1, 1, 0).GetNormalizedCopy(), 0.7);
            Matrix4 m = Matrix4.ComposeMatrix(turn, new Vector3(2, 3, 4), new Vector3(5, 6, 7));

            // The scale stretches x to (2,0,0) before the turn and the shift are applied.
            Assert.True(turn * new Vector3(2, 0, 0) + new Vector3(5, 6, 7) == m * Vector3.XAxis);
            m.DecomposeMatrix(out Matrix3 rotation, out Vector3 translation, out Vector3 scale);
            Assert.True(new Vector3(2, 3, 4) == scale);
            Assert.True(new Vector3(5, 6, 7) == translation);
            Assert.True(turn.Column2 == rotation.Column2);

            Matrix4 mirrored = Matrix4.ScaleMatrix(new Vector3(1, 1, -1));
            mirrored.DecomposeMatrix(out rotation, out translation, out scale);
            // A mirror keeps a proper rotation, the identity here, and carries the -1 in the z
            // scale.
            Assert.True(Vector3.ZAxis == rotation.Column3);
            Assert.Equal(-1, scale.Z, 9);
        }

        [Fact]
        public void InverseAffine_UndoesTheTransform_AndFailsWhenSingular()
        {
            Matrix4 m = Matrix4.RotationAboutAxis(new Vector3(1, 2, 3), Vector3.YAxis, 1.1) * Matrix4.ScaleMatrix(2);
            Vector3 p = new Vector3(4, -5, 6);

            Assert.True(m.GetInverseAffine(out Matrix4 inverse));
            Assert.True(p == inverse * (m * p));
            // A zero y scale makes the matrix singular, so no inverse is given.
            Assert.False(Matrix4.ScaleMatrix(new Vector3(1, 0, 1)).GetInverseAffine(out inverse));
        }

        [Fact]
        public void TransposedArray_ListsRowsWithTheTranslationLast()
        {
            Matrix4 m = Matrix4.TranslationMatrix(new Vector3(7, 8, 9));
            m.Transpose();
            // After the transpose ToArray gives the rows, so each of the first three rows ends
            // with its translation part.
            Assert.Equal(new double[] { 1, 0, 0, 7, 0, 1, 0, 8, 0, 0, 1, 9, 0, 0, 0, 1 }, m.ToArray());
        }

        [Fact]
        public void StarIsCrossAndPercentIsDot_AndRotationToTurnsOntoTarget()
        {
            Assert.True(Vector3.ZAxis == Vector3.XAxis * Vector3.YAxis);
            // Dot product: 1*4 + 2*5 + 3*6 = 32.
            Assert.Equal(32, new Vector3(1, 2, 3) % new Vector3(4, 5, 6));
            Vector3 target = new Vector3(1, -2, 2).GetNormalizedCopy();
            Assert.True(target == Vector3.ZAxis.GetRotationTo(target) * Vector3.ZAxis);
            // Turning z onto -z is the opposite-vector case, where no single axis is fixed by the
            // two vectors.
            Assert.True(-Vector3.ZAxis == Vector3.ZAxis.GetRotationTo(-Vector3.ZAxis).GetRotationMatrix() * Vector3.ZAxis);
        }
    }
}
