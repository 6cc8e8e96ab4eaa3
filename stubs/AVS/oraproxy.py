#!/usr/bin/env python3
"""AVS stand-in (stubs/AVS): a pass-through between the ODBC driver and pgbouncer that gives a
subquery in FROM without a name one, as Oracle allows it and PostgreSQL 15 does not
("FROM (SELECT ..) GROUP BY .."). It changes only the SQL text of Query and Parse messages.
    oraproxy.py <port> <pgbouncer socket>   (listens on 127.0.0.1:<port>; started by avs.sh)
"""
import asyncio
import re
import struct
import sys

# words that may follow a derived table where it has no name
FOLLOWERS = re.compile(r"\s*($|[),;]|(GROUP|WHERE|ORDER|HAVING|UNION|INNER|LEFT|RIGHT|FULL|CROSS|JOIN|ON|CONNECT)\b)", re.I)


def name_derived_tables(sql):
    out, depth, opened, i, n = [], 0, [], 0, 0
    while i < len(sql):
        ch = sql[i]
        if ch == "'":
            j = sql.index("'", i + 1) + 1 if "'" in sql[i + 1:] else len(sql)
            out.append(sql[i:j])
            i = j
            continue
        if ch == "(":
            opened.append(bool(re.search(r"\bFROM\s*$", sql[:i], re.I) and re.match(r"\s*SELECT\b", sql[i + 1:], re.I)))
        elif ch == ")" and opened:
            if opened.pop() and FOLLOWERS.match(sql, i + 1):
                n += 1
                ch = ") oraproxy_sub%d" % n
        out.append(ch)
        i += 1
    return "".join(out)


async def pipe(reader, writer):
    try:
        while data := await reader.read(65536):
            writer.write(data)
            await writer.drain()
    finally:
        writer.close()


async def client_to_server(reader, writer):
    try:
        # startup phase: SSL/GSS requests and the startup message carry no type byte
        while True:
            head = await reader.readexactly(8)
            length, code = struct.unpack("!ii", head)
            writer.write(head + await reader.readexactly(length - 8))
            if code not in (80877103, 80877104):
                break
        while True:
            kind = await reader.readexactly(1)
            (length,) = struct.unpack("!i", await reader.readexactly(4))
            body = await reader.readexactly(length - 4)
            if kind == b"Q":
                body = name_derived_tables(body[:-1].decode()).encode() + b"\0"
            elif kind == b"P":
                name, rest = body.split(b"\0", 1)
                query, rest = rest.split(b"\0", 1)
                body = name + b"\0" + name_derived_tables(query.decode()).encode() + b"\0" + rest
            writer.write(kind + struct.pack("!i", len(body) + 4) + body)
            await writer.drain()
    except (asyncio.IncompleteReadError, ConnectionError):
        pass
    finally:
        writer.close()


async def main(listen_port, server_socket):
    async def connected(client_reader, client_writer):
        server_reader, server_writer = await asyncio.open_unix_connection(server_socket)
        await asyncio.gather(client_to_server(client_reader, server_writer), pipe(server_reader, client_writer),
                             return_exceptions=True)

    server = await asyncio.start_server(connected, "127.0.0.1", listen_port)
    async with server:
        await server.serve_forever()


if __name__ == "__main__":
    asyncio.run(main(int(sys.argv[1]), sys.argv[2]))
