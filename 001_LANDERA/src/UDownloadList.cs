public class UDownloadList { }
