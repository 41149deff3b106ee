namespace GooglePlayGames.BasicApi {
    /// <summary>
    /// The delegate takes an encrypt flag and a buffer, and returns bytes.
    /// </summary>
    public delegate byte[] BufferEncrypter(bool encrypt, byte[] data);
}
