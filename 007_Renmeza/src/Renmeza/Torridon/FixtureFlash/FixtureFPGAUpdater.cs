/*
 * Chip type codes, and an interface yielding first and next buffers for programming and verifying.
 */
namespace Renmeza.Torridon.FixtureFlash
{
    public enum JedChipTypeEnum {
        NONE,
        XP2,
        XO2
    }

    interface IProgramImageInterface<T>{
       T[] GetFirstProgramBuffer();

       T[] GetNextProgramBuffer();

       T[] GetFirstVerifyBuffer();

       T[] GetNextVerifyBuffer();
    }
}
