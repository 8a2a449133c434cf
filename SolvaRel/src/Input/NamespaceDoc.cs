namespace SolvaRel.Input
{
    /// <summary>
    /// SolvaRel 라이브러리의 크리티컬 로우-레벨 인풋 관련 기능을 제공하는 네임스페이스입니다.
    /// <br />SolvaRel 라이브러리와 상호작용하는 서브 기능들은 다른 네임스페이스에서 더 찾아볼 수 있습니다.
    /// </summary>
    class NamespaceDoc { }
}
