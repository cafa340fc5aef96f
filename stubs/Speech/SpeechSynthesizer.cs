// Stand-in for System.Speech.Synthesis, which Mono does not have: it writes what it would say, and
// that it stopped, to standard output.
namespace System.Speech.Synthesis
{
    public class Prompt
    {
    }

    public class SpeechSynthesizer
    {
        public Prompt SpeakAsync(string textToSpeak)
        {
            Console.WriteLine("Speaking: " + textToSpeak);
            return new Prompt();
        }

        public void SpeakAsyncCancelAll()
        {
            Console.WriteLine("Speaking stopped");
        }
    }
}
