namespace Core.TourModules.AudioModule
{
    // Другой звук (видео, звук действия), на время которого звук тура на паузе
    public interface IAnotherSource
    {
    }
}
