/*
 * Checks Common and errorCode without a device: command framing and frame checks, TLV parsing and
 * re-encoding, and return-code text. The assembly attribute runs all test collections one after
 * another, so these tests never run beside the Demo tests, which change the SDK's static device
 * state.
 */
using System.Collections.Generic;
using GardaTia;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
    public class CommonTests
    {
        [Fact]
        public void MakeCommandBuildsTheNgaFrameThatCheckPackageAccepts()
        {
            // This is the same frame that DeviceTests expects as the IN line for a
            // firmware-version click.
            byte[] frame = Common.makeCommand(Common.getByteArray("784601"));
            Assert.Equal("0203007846013fbf03", Common.getHexStringFromBytes(frame));
            int frames = 0;
            Assert.True(Common.CheckPackage(frame, frame.Length, ref frames));
            // A length one short of the frame still gives 0, while flipping a bit in byte 6 gives
            // -1; frames is passed by ref through all three checks.
            Assert.Equal(0, Common.CheckNGAResponse(frame, frame.Length - 1, ref frames));
            frame[6] ^= 1;
            Assert.Equal(-1, Common.CheckNGAResponse(frame, frame.Length, ref frames));
        }

        [Fact]
        public void TlvParsingGivesUpperCaseTagsAndReencodesInTagOrder()
        {
            byte[] tlv = Common.getByteArray("9f0206000000001000 5a08 4761739001010010 dfee2502 0100");
            Dictionary<string, string> tags = Common.processTLVUnencrypted(tlv);
            Assert.Equal("000000001000", tags["9F02"]);
            Assert.Equal("4761739001010010", tags["5A"]);
            Assert.Equal("0100", tags["DFEE25"]);
            // Tags are re-encoded in ascending name order (5A, 9F02, DFEE25), not in input order.
            Assert.Equal("5a0847617390010100109f0206000000001000dfee25020100", Common.getHexStringFromBytes(Common.encodeTags(tags)));
        }

        [Fact]
        public void TlvWithLongLengthIsReadWhole()
        {
            byte[] value = new byte[200];
            // 81 c8 is the BER long form: one length byte follows, 0xC8 = 200, so the value reads
            // back as 400 hex digits.
            byte[] tlv = Common.combineByteArrays(Common.getByteArray("df8101" + "81c8"), value);
            Dictionary<string, string> tags = Common.processTLVUnencrypted(tlv);
            Assert.Equal(400, tags["DF8101"].Length);
            Assert.Equal(tlv, Common.encodeTags(tags));
        }
    }

    public class ErrorCodeTests
    {
        [Fact]
        public void ErrorStringIsTheDescriptionBesideTheCode()
        {
            Assert.Equal("No Terminal data", errorCode.getErrorString(RETURN_CODE.RETURN_CODE_NO_TERMINAL_DATA));
            // A code without a description gives its enum name instead.
            Assert.Equal("RETURN_CODE_FAILED", errorCode.getErrorString(RETURN_CODE.RETURN_CODE_FAILED));
        }
    }
}
