/*
 * Tests a user round trip through the rig's connector: users are written with SetCompleteUserInfo,
 * then read, looked up, deleted or cleared, and the results are checked both through the connector
 * and against the terminal's own Users and Log collections. Each test calls Rig.Connect for its
 * own rig, so no state carries from one test to the next.
 */
using System;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace Tests
{
    public class UserTests
    {
        /// <summary>
        /// A fixed seed gives the same bytes on every run, and distinct seeds give distinct
        /// buffers, so assertions can tell templates and face data apart.
        /// </summary>
        private static byte[] Bytes(int length, int seed)
        {
            byte[] bytes = new byte[length];
            new Random(seed).NextBytes(bytes);
            return bytes;
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AnEnrolledUserComesBackWithItsCardFingerprintsAndFace(bool faceEx)
        {
            Rig rig = Rig.Connect(faceEx);
            byte[] templates = Bytes(768, 1);
            byte[] image = Bytes(faceEx ? 5000 : 16384, 2);
            DataTable faces = AccessUtils.AccessUtils.GenerateFacesTable();
            // With faceEx the image buffer also fills the last column, which is what the faceEx
            // branch below expects back as templateBytes; otherwise that column gets an unrelated
            // 90240-byte buffer.
            faces.Rows.Add(0, "", 16384, image, 30, 0, faceEx ? image : Bytes(90240, 3));

            Assert.True(rig.Connector.SetCompleteUserInfo(1001, "Ana Silva", 1234, true, 0, "12345678", faceEx ? 0 : 1, templates, 0, 0, faces));
            DataTable users = rig.Connector.GetAllUserInfo(true, true, false);

            // Assert.Single fails unless exactly one user comes back, and hands over that row.
            DataRow user = Assert.Single(users.Rows.Cast<DataRow>());
            Assert.Equal("1001", user["EnrollNumber"]);
            Assert.Equal("Ana Silva", user["Name"]);
            Assert.Equal("12345678", user["CardNumber"]);
            //the terminal keeps the PIN's hash, as the SDK makes it
            Assert.Equal(SHA256.HashData(Encoding.ASCII.GetBytes("1234")), rig.Terminal.Users["1001"].Pin);
            DataTable fingers = (DataTable)user["Fingers"];
            DataTable userFaces = (DataTable)user["Faces"];
            if (faceEx)
            {
                Assert.Equal(image, userFaces.Rows[0]["templateBytes"]);
            }
            else
            {
                Assert.Equal(templates, fingers.Rows[0]["templateBytes"]);
                Assert.Equal(image, userFaces.Rows[0]["imageData"]);
            }
        }

        [Fact]
        public void GetUserInfoReturnsTheUserAskedForAlone()
        {
            Rig rig = Rig.Connect();
            Assert.True(rig.Connector.SetCompleteUserInfo(7, "Rui", 1, true, 0, 111u, 0, new byte[0], 0, new byte[0]));
            Assert.True(rig.Connector.SetCompleteUserInfo(8, "Eva", 2, true, 0, 222u, 0, new byte[0], 0, new byte[0]));

            // Two users are enrolled first, so a single row here shows the lookup filters by
            // number 8 instead of returning everyone.
            DataRow user = Assert.Single(rig.Connector.GetUserInfo(8).Rows.Cast<DataRow>());

            Assert.Equal("Eva", user["Name"]);
            Assert.Equal("222", user["CardNumber"]);
        }

        [Fact]
        public void DeleteEnrollDataRemovesTheUserAndFailsForAnUnknownOne()
        {
            Rig rig = Rig.Connect();
            Assert.True(rig.Connector.SetCompleteUserInfo(7, "Rui", 1, true, 0, 111u, 0, new byte[0], 0, 0, new byte[0]));

            // The first delete must succeed without adding to rig.Errors.
            Assert.True(rig.Connector.DeleteEnrollData(7, 0));
            Assert.Empty(rig.Terminal.Users);
            Assert.Empty(rig.Errors);

            // Deleting the same number again fails and records exactly one error.
            Assert.False(rig.Connector.DeleteEnrollData(7, 0));
            Assert.Single(rig.Errors);
        }

        [Fact]
        public void ClearAllDataEmptiesTheUsersAndTheLog()
        {
            Rig rig = Rig.Connect();
            Assert.True(rig.Connector.SetCompleteUserInfo(7, "Rui", 1, true, 0, 111u, 0, new byte[0], 0, new byte[0]));
            // A card read before clearing lets the empty-log check cover entries made by card
            // presentation.
            rig.Terminal.PresentCard(111, 0);

            Assert.True(rig.Connector.ClearAllData());

            Assert.Empty(rig.Terminal.Users);
            Assert.Empty(rig.Terminal.Log);
        }
    }
}
