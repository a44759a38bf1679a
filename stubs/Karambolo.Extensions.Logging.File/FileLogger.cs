// Replacement for the Karambolo.Extensions.Logging.File package (not served by any registry
// here): only the members the recorder calls. It writes one line per log entry to each
// configured file and starts the file afresh once it would grow past MaxFileSize.
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Karambolo.Extensions.Logging.File;

public enum LogFileAccessMode { KeepOpen, OpenTemporarily }

public class LogFileOptions
{
    public string Path { get; set; } = "";
    public LogFileAccessMode FileAccessMode { get; set; } = LogFileAccessMode.KeepOpen;
    public long? MaxFileSize { get; set; }
}

public class FileLoggerOptions
{
    public string RootPath { get; set; } = "";
    public LogFileOptions[] Files { get; set; } = [];
}

public static class FileLoggerExtensions
{
    public static ILoggingBuilder AddFile(this ILoggingBuilder builder, Action<FileLoggerOptions> configure)
    {
        var options = new FileLoggerOptions();
        configure(options);
        builder.Services.AddSingleton<ILoggerProvider>(new FileLoggerProvider(options));
        return builder;
    }
}

internal sealed class FileLoggerProvider(FileLoggerOptions options) : ILoggerProvider
{
    private readonly LogFile[] _files = options.Files.Select(file => new LogFile(options.RootPath, file)).ToArray();

    public ILogger CreateLogger(string categoryName) => new FileLogger(categoryName, _files);

    public void Dispose()
    {
        foreach (var file in _files)
            file.Dispose();
    }
}

internal sealed class FileLogger(string category, LogFile[] files) : ILogger
{
    public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

    public bool IsEnabled(LogLevel logLevel) => logLevel != LogLevel.None;

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
    {
        if (!IsEnabled(logLevel))
            return;
        var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{logLevel}] {category}: {formatter(state, exception)}";
        if (exception != null)
            line += Environment.NewLine + exception;
        foreach (var file in files)
            file.Write(line + Environment.NewLine);
    }
}

internal sealed class LogFile(string rootPath, LogFileOptions options) : IDisposable
{
    private readonly string _path = Path.Combine(rootPath, options.Path);
    private FileStream? _stream;

    public void Write(string text)
    {
        var bytes = Encoding.UTF8.GetBytes(text);
        lock (this)
        {
            var stream = _stream ?? Open();
            if (options.MaxFileSize is long max && stream.Length + bytes.Length > max)
                stream.SetLength(0);
            stream.Seek(0, SeekOrigin.End);
            stream.Write(bytes);
            stream.Flush();
            if (options.FileAccessMode == LogFileAccessMode.KeepOpen)
                _stream = stream;
            else
                stream.Dispose();
        }
    }

    private FileStream Open()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        return new FileStream(_path, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete);
    }

    public void Dispose()
    {
        lock (this)
            _stream?.Dispose();
    }
}
