using System.Media;
using System.Reflection;

namespace BaseUI
{
    /// <summary>
    /// 新消息提示音
    /// </summary>
    public static class PlaySoundHelper
    {
        public static void PlayVoice()
        {
            new SoundPlayer(Assembly.GetExecutingAssembly().GetManifestResourceStream("syridex.Resources.msg.wav")).Play();
        }
    }
}
