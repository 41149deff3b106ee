public class UDownload { }
