namespace SolvaRel.Sound
{
    /// <summary>
    /// SolvaRel 2.0을 위한 새로운 사운드 웨이브 시스템 네임스페이스입니다.
    /// </summary>
    class NamespaceDoc { }
}
