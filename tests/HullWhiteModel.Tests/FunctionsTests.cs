/*
 * Checks that a key stored by one KeysStorage is read back by a fresh instance that uses the same
 * folder name under the user's application data folder, and checks the accepted shape of a key.
 */
using System;
using System.IO;
using Functions;
using Xunit;

namespace HullWhiteModel.Tests
{
    public class FunctionsTests
    {
        [Fact]
        public void StoredKeyIsReadBackByANewStorage()
        {
            // A unique folder name keeps runs apart, and the finally block deletes the folder even
            // when an assertion fails.
            string folderName = "HullWhiteModel.Tests-" + Guid.NewGuid().ToString("N");
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), folderName);
            try
            {
                new KeysStorage(folderName).SetKey("stored text");
                Assert.Equal("stored text", new KeysStorage(folderName).Key);
            }
            finally
            {
                Directory.Delete(path, true);
            }
        }

        [Fact]
        public void KeyShapeIsFourDashedGroupsOfFiveCapitals()
        {
            Assert.True(Verification.IsValidKey("ABCDE-FGHIJ-KLMNO-PQRST"));
            // The refused cases are a short last group, a 4-and-6 split, a lowercase letter and a
            // digit.
            Assert.False(Verification.IsValidKey("ABCDE-FGHIJ-KLMNO-PQRS"));
            Assert.False(Verification.IsValidKey("ABCD-EFGHIJ-KLMNO-PQRST"));
            Assert.False(Verification.IsValidKey("ABCDE-FGHIJ-KLMNO-PQRSt"));
            Assert.False(Verification.IsValidKey("ABCDE-FGHIJ-KLMNO-PQRS1"));
        }
    }
}
